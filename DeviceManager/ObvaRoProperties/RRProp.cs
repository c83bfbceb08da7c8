using System;
using System.ComponentModel;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DeviceManager.Tests")]

namespace ObvaRo.DeviceManager.ObvaRoProperties
{
    /// <summary>
    /// One row of a device window's property list: category, label, value, description and how the value is edited.
    /// </summary>
    public class RRProp : INotifyPropertyChanged
    {
        public enum PropTypeEnum { ReadOnly, Editable, Button, Time, Date, ColourSlider, BrightnessSlider }

        private object propValue;

        public RRProp(string propCat, string prop, object propValue, PropTypeEnum propType = PropTypeEnum.ReadOnly, string propDesc = null)
        {
            PropCat = propCat;
            Prop = prop;
            // The field is set directly, so construction raises neither PropertyChanged nor
            // DataChanged.
            this.propValue = propValue;
            PropType = propType;
            // The default description is the label without trailing colons, e.g. "Serial Number:"
            // gives "Serial Number". With no description given, prop must not be null.
            PropDesc = propDesc ?? prop.TrimEnd(':');
        }

        public string PropCat { get; set; }

        public string Prop { get; set; }

        public string PropDesc { get; }

        public PropTypeEnum PropType { get; }

        /// <summary>The value shown; setting it (from the list or from code) raises DataChanged.</summary>
        public object PropValue
        {
            get => propValue;
            set
            {
                // There is no equality check, so assigning the same value still raises both events
                // and reruns DataChanged handlers.
                propValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PropValue)));
                DataChanged?.Invoke(this);
            }
        }

        public event Action<object> DataChanged;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
