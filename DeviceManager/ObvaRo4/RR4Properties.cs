/*
 * Wraps an ObvaRo4IpLocationInfo as an object for a property grid. The ID properties read and
 * write the wrapped location info directly, and the device information properties derive display
 * strings from it on every read. PropertiesDeluxeTypeConverter orders the rows by PropertyOrder
 * within their sorted categories. Setting Name or Description updates the location info first and
 * then raises PropertyChanged, so a listener always sees the new value.
 */
using System;
using System.ComponentModel;
using ObvaRo.DeviceManager.ObvaRoProperties.Attributes;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.Util;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    /// <summary>
    /// Property grid view of a network irNetBox (XPort or XS).
    /// </summary>
    [TypeConverter(typeof(PropertiesDeluxeTypeConverter))]
    [DefaultProperty("Name")]
    public class RR4Properties
    {
        /// <summary>
        /// The location info passed to the constructor, shared with subclasses. Every property
        /// reads through it and nothing checks it for null, so a null one fails on the first
        /// property read.
        /// </summary>
        protected ObvaRo4IpLocationInfo Rr4LocInfo;
        /// <summary>
        /// Raised with no arguments after Name or Description is set, so a listener cannot tell
        /// which of the two changed.
        /// </summary>
        public event Action PropertyChanged;

        [Description("User defined name for the device.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(1)]
        public string Name
        {
            // Edits land in the location info itself, so any other holder of the same object sees
            // them.
            get => this.Rr4LocInfo.Name;
            set
            {
                this.Rr4LocInfo.Name = value;
                this.OnPropertyChanged();
            }
        }

        [Description("Device description e.g. 'Rack 3 STB monitor unit'.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(2)]
        public string Description
        {
            get => this.Rr4LocInfo.Description;
            set
            {
                this.Rr4LocInfo.Description = value;
                this.OnPropertyChanged();
            }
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

        [DisplayName("IP Address")]
        [Description("The IP address of the device.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(2)]
        public string IpAddress => this.Rr4LocInfo.IPAddress.ToString();

        /// <summary>
        /// The raw MAC bytes of the location info are formatted through IpUtils each time the row
        /// is shown.
        /// </summary>
        [DisplayName("MAC Address")]
        [Description("The MAC address of the device's network interface.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(3)]
        public string MacAddress => IpUtils.MacAddrBytesToStr(this.Rr4LocInfo.MACAddress);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initRr4LocInfo">The location of the irNetBox.</param>
        public RR4Properties(ObvaRo4IpLocationInfo initRr4LocInfo)
        {
            this.Rr4LocInfo = initRr4LocInfo;
        }

        protected void OnPropertyChanged()
        {
            // Null-conditional, so setting a property with no subscribers does nothing beyond the
            // update.
            this.PropertyChanged?.Invoke();
        }
    }
}
