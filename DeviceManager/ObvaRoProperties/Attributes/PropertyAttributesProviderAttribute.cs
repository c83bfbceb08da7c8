using System;

namespace ObvaRo.DeviceManager.ObvaRoProperties.Attributes
{
    /// <summary>
    /// Names the method (signature of PropertyAttributesProvider) that sets the attributes of a property at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttributesProviderAttribute : Attribute
    {
        /// <summary>
        /// The name is stored unchecked and must name a method with the PropertyAttributesProvider
        /// signature.
        /// </summary>
        public PropertyAttributesProviderAttribute(string propertyAttributesProviderName)
        {
            PropertyAttributesProviderName = propertyAttributesProviderName;
        }

        public string PropertyAttributesProviderName { get; }
    }
}
