using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ObvaRo.DeviceManager.ObvaRoProperties.Attributes
{
    /// <summary>
    /// Type converter for property grid objects: orders the properties by PropertyOrder and applies
    /// the attributes given by a property's PropertyAttributesProvider. ShouldSerializeX methods are
    /// honoured by the property descriptors handed out.
    /// </summary>
    public class PropertiesDeluxeTypeConverter : TypeConverter
    {
        // The grid sorts by display name, so the order is kept by prefixing (like CustomSortedCategoryAttribute) a non-printing character
        private const char NonPrintableChar = '\u200A';

        public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Properties with PropertyOrder sort by it. Those without go last, and the original
            // index keeps ties stable.
            var props = TypeDescriptor.GetProperties(value, attributes).Cast<PropertyDescriptor>()
                .Select((p, i) => new { Prop = p, Index = i, Order = (p.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order })
                .OrderBy(p => p.Order ?? int.MaxValue).ThenBy(p => p.Index).ToList();
            // Padding is maxOrder minus the property's order, so orders 1, 2 and 5 get 4, 3 and 0
            // prefix characters. With no ordered properties, or none at all, Max yields null and
            // padding uses 0.
            int maxOrder = props.Max(p => p.Order) ?? 0;
            return new PropertyDescriptorCollection(props.Select(p => Deluxe(value, p.Prop, maxOrder - p.Order)).ToArray(), true);
        }

        private static PropertyDescriptor Deluxe(object value, PropertyDescriptor prop, int? padding)
        {
            var newAttributes = new List<Attribute>();
            if (padding != null)
                newAttributes.Add(new DisplayNameAttribute(new string(NonPrintableChar, padding.Value) + prop.DisplayName));

            if (prop.Attributes[typeof(PropertyAttributesProviderAttribute)] is PropertyAttributesProviderAttribute pap)
            {
                // The provider method is found by name on the instance, including non-public ones.
                // It receives the current read-only state and may change it.
                MethodInfo method = value.GetType().GetMethod(pap.PropertyAttributesProviderName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var propertyAttributes = new PropertyAttributes { IsReadOnly = prop.IsReadOnly };
                ((PropertyAttributesProvider)Delegate.CreateDelegate(typeof(PropertyAttributesProvider), value, method))(propertyAttributes);
                newAttributes.Add(new ReadOnlyAttribute(propertyAttributes.IsReadOnly));
            }
            // A property with nothing to add is returned unchanged.
            return newAttributes.Count == 0 ? prop : TypeDescriptor.CreateProperty(value.GetType(), prop, newAttributes.ToArray());
        }
    }
}
