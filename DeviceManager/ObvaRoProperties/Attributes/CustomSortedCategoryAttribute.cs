/*
 * Orders property-grid categories by prefixing each name with leading carriage returns.
 */
using System.ComponentModel;

namespace ObvaRo.DeviceManager.ObvaRoProperties.Attributes {
    public class CustomSortedCategoryAttribute : CategoryAttribute {
        private const char NonPrintableChar = '\r';
     
        /// <summary>
        /// Prefixes totalCategories - categoryPos carriage returns, so "ID" at 1 of 2 gets one and
        /// position 2 of 2 gets none; a position above the total makes PadLeft throw.
        /// </summary>
        public CustomSortedCategoryAttribute(string category, ushort categoryPos, ushort totalCategories) : base((category.PadLeft(category.Length+(totalCategories- categoryPos),NonPrintableChar)))
        {
       
        }
        
     }
}
