using System;

namespace ObvaRo.DeviceManager.ObvaRoProperties.Attributes
{
    /// <summary>
    /// Position of a property within its category (honoured by PropertiesDeluxeTypeConverter).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        /// <summary>
        /// Any int is accepted, and gaps or negative values are not checked here.
        /// </summary>
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }
}
