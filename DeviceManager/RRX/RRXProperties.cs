/*
 * Presents an ObvaRoX device's location record as a described, sorted property-grid object. Name
 * and Description read and write the shared LocationInfo and raise PropertyChanged after each
 * write. The device-information entries are recomputed on every read and fall back to "Unknown"
 * when the record's type is not ObvaRoX. The constructor fixes the read-only and no-serialization
 * flags, which Name's attribute provider and ShouldSerializeName consult.
 */
using System.ComponentModel;
using ObvaRo.DeviceManager.ObvaRoProperties.Attributes;
using ObvaRo.ObvaRo4.StreamIO.X;

namespace ObvaRo.DeviceManager.RRX
{
    [TypeConverter (typeof (PropertiesDeluxeTypeConverter))] [DefaultProperty (nameof (Name))]
    public class RRXProperties
    {
        protected ObvaRoX Rrx;
        protected LocationInfo RrxLocInfo;
        
        private readonly bool isReadOnly;
        private readonly bool noSerialization;
        
        public event System.Action PropertyChanged;

        // Since ShouldSerialize is only checked on types with a TypeConverter that returns True for
        // GetPropertiesSupported, having the method here is OK even though the serialize does not belong in this class.
        private bool ShouldSerializeName () => !noSerialization;

        public RRXProperties (LocationInfo initRrxLocInfo)
        {
            RrxLocInfo = initRrxLocInfo;
            // Resolves the device object for this location; NumIROutputs and NoHPOutputs read
            // their counts from it.
            Rrx = ObvaRoX.GetInstance (RrxLocInfo);

            // Both flags are readonly and set only here, so Name stays read-only and unserialized
            // for the object's lifetime.
            isReadOnly = true;
            noSerialization = true;
        }

        /// <summary>
        /// Bound to Name by method name through PropertyAttributesProvider; it copies the
        /// constructor's read-only flag into the attributes.
        /// </summary>
        public void ReadOnlyPropertyAttributesProvider (PropertyAttributes attributes) => attributes.IsReadOnly = isReadOnly;

        [Description ("User defined name for the device.")]
        [CustomSortedCategory ("ID", 1, 2)]
        [PropertyOrder (1)]
        [PropertyAttributesProvider (nameof (ReadOnlyPropertyAttributesProvider))]
        public string Name
        {
            get => RrxLocInfo.Name;
            set
            {
                RrxLocInfo.Name = value;
                OnPropertyChanged ();
            }
        }

        [Description ("Device description e.g. 'Rack 3 STB monitor unit'.")]
        [CustomSortedCategory ("ID", 1, 2)]
        [PropertyOrder (2)]
        public string Description
        {
            get => RrxLocInfo.Description;
            set
            {
                RrxLocInfo.Description = value;
                OnPropertyChanged ();
            }
        }

        [DisplayName ("Device Type")]
        [System.ComponentModel.Description ("The type of device.")]
        [CustomSortedCategory ("Device Information", 2, 2)]
        [PropertyOrder (1)]
        public string DeviceType => LocationInfo.IsObvaRoX (RrxLocInfo.RRType)
                                        ? RrxLocInfo.ProductName
                                        : "Unknown";

        [DisplayName ("No. of IR Outputs")]
        [System.ComponentModel.Description ("The number of IR outputs on the device.")]
        [System.ComponentModel.Category ("Device Information")]
        [PropertyOrder (2)]
        public string NumIROutputs => LocationInfo.IsObvaRoX (RrxLocInfo.RRType)
                                      ? Rrx.NumIROutputs.ToString ()
                                      : "Unknown";

        [DisplayName ("High Power Outputs")]
        [System.ComponentModel.Description ("Which of the IR outputs are switchable between high and low power.")]
        [System.ComponentModel.Category ("Device Information")]
        [PropertyOrder (3)]
        public string NoHPOutputs => !LocationInfo.IsObvaRoX (RrxLocInfo.RRType)
                                     ? "Unknown"
                                     : $"Outputs 1 to {Rrx.NumIROutputs} - 100 levels";
        
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged () => PropertyChanged?.Invoke ();
    }
}
