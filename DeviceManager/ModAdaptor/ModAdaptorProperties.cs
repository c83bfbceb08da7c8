/*
 * Exposes a module adaptor's identity and version to a property grid. Category, order and display
 * attributes arrange the entries into an ID group and a device information group. Name and
 * Description read and write the adaptor's location info and raise PropertyChanged after each
 * write. Device type, serial number and firmware version are read-only. The adaptor interface is
 * obtained once, in the constructor, from the location info.
 */
using System;
using System.ComponentModel;
using ObvaRo.DeviceManager.ObvaRoProperties.Attributes;
using ObvaRo.Module;

namespace ObvaRo.DeviceManager.ModAdaptor
{
    /// <summary>
    /// Property grid view of a USB module adaptor.
    /// </summary>
    [TypeConverter(typeof(PropertiesDeluxeTypeConverter))]
    [DefaultProperty("Name")]
    public class ModAdaptorProperties
    {
        protected IObvaRo ModAdpt;
        protected ModuleAdaptorLocationInfo ModAdptLocInfo;
        /// <summary>
        /// Raised only by the Name and Description setters, and it carries no indication of which
        /// property changed.
        /// </summary>
        public event Action PropertyChanged;

        [Description("User defined name for the device.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(1)]
        public string Name
        {
            get => this.ModAdptLocInfo.Name;
            set
            {
                // The new value goes straight into the location info object, so anything else
                // holding that object sees it too.
                this.ModAdptLocInfo.Name = value;
                this.OnPropertyChanged();
            }
        }

        [Description("Device description e.g. 'Rack 3 STB monitor unit'.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(2)]
        public string Description
        {
            get => this.ModAdptLocInfo.Description;
            set
            {
                this.ModAdptLocInfo.Description = value;
                this.OnPropertyChanged();
            }
        }

        [DisplayName("Device Type")]
        [Description("The type of device.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(1)]
        public string DeviceType => this.ModAdptLocInfo.ProductName;

        [DisplayName("Serial Number")]
        [Description("The serial number of the module adaptor.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(2)]
        public int SerialNumber => this.ModAdptLocInfo.SerialNumber;

        /// <summary>
        /// Read from the adaptor object on each access, unlike the other device facts, which come
        /// from the location info.
        /// </summary>
        [DisplayName("Firmware Version")]
        [Description("The firmware version of the module adaptor.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(3)]
        public string FirmwareVersion => this.ModAdpt.FirmwareVersion;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initModAdptLocInfo">The location of the module adaptor.</param>
        public ModAdaptorProperties(ModuleAdaptorLocationInfo initModAdptLocInfo)
        {
            this.ModAdptLocInfo = initModAdptLocInfo;
            // The location info has to be stored first, because the adaptor object is obtained
            // from it.
            this.ModAdpt = this.ModAdptLocInfo.GetObvaRo();
        }

        protected void OnPropertyChanged()
        {
            this.PropertyChanged?.Invoke();
        }
    }
}
