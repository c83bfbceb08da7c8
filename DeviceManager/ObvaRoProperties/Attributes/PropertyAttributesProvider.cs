/*
 * Callback signature that takes one PropertyAttributes object and returns nothing.
 */
namespace ObvaRo.DeviceManager.ObvaRoProperties.Attributes
{
    public delegate void PropertyAttributesProvider(PropertyAttributes propertyAttributes);       
}
