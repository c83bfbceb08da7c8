/*
 * Wraps an ObvaRo4USBLocationInfo for a property grid and also holds the device object fetched
 * from it in the constructor. Name and Description read and write the location info and raise no
 * change event. Serial number, product version and firmware version are read from the device
 * object each time they are shown. PropertiesDeluxeTypeConverter orders the rows by PropertyOrder
 * within their categories.
 */
using System;
using System.ComponentModel;
using ObvaRo.DeviceManager.ObvaRoProperties.Attributes;
using ObvaRo.ObvaRo4.USB;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    /// <summary>
    /// Property grid view of a USB irNetBox (MK-III USB).
    /// </summary>
    [TypeConverter(typeof(PropertiesDeluxeTypeConverter))]
    [DefaultProperty("Name")]
    public class RR4USBProperties
    {
        /// <summary>
        /// Obtained once in the constructor from the location info; all the device information rows
        /// except Device Type read through this one object.
        /// </summary>
        protected IObvaRo Rr4;
        protected ObvaRo4USBLocationInfo Rr4LocInfo;

        [Description("User defined name for the device.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(1)]
        public string Name
        {
            get => this.Rr4LocInfo.Name;
            // Unlike RR4Properties, setting Name or Description raises no event, so other views
            // are not told of the change.
            set => this.Rr4LocInfo.Name = value;
        }

        [Description("Device description e.g. 'Rack 3 STB monitor unit'.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(2)]
        public string Description
        {
            get => this.Rr4LocInfo.Description;
            set => this.Rr4LocInfo.Description = value;
        }

        /// <summary>
        /// The product name is shown only when RRType counts as an ObvaRo4 type; any other type
        /// shows "Unknown".
        /// </summary>
        [DisplayName("Device Type")]
        [Description("The type of device.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(1)]
        public string DeviceType => LocationInfo.IsObvaRo4(this.Rr4LocInfo.RRType) ? this.Rr4LocInfo.ProductName : "Unknown";

        /// <summary>
        /// Read from the device information on every access rather than being cached.
        /// </summary>
        [DisplayName("Serial Number")]
        [Description("The serial number of the device.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(2)]
        public int SerialNumber => this.Rr4.DeviceInformation.SerialNumber;

        [DisplayName("Product Version")]
        [Description("The product version.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(3)]
        public Version ProductVersion => this.Rr4.DeviceInformation.ProductDescriptor.Version;

        /// <summary>
        /// Taken from the device object each time the row is shown.
        /// </summary>
        [DisplayName("Firmware Version")]
        [Description("The firmware version of the device.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(4)]
        public string FirmwareVersion => this.Rr4.FirmwareVersion;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initRr4LocInfo">The location of the irNetBox.</param>
        public RR4USBProperties(ObvaRo4USBLocationInfo initRr4LocInfo)
        {
            // The location info must be stored first because GetObvaRo is called on it on the next
            // line.
            this.Rr4LocInfo = initRr4LocInfo;
            this.Rr4 = this.Rr4LocInfo.GetObvaRo();
        }
    }
}
