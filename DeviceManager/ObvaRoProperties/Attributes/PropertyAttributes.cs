namespace ObvaRo.DeviceManager.ObvaRoProperties.Attributes
{
    /// <summary>
    /// Attributes of a property, as set by its PropertyAttributesProvider.
    /// </summary>
    public class PropertyAttributes
    {
        /// <summary>
        /// Defaults to false when a provider leaves it unset.
        /// </summary>
        public bool IsReadOnly { get; set; }
    }
}
