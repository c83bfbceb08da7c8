/*
 * Exposes one device location to a property grid: `Name` and `Description` read from and write to
 * the location info and raise `PropertyChanged`, while `DeviceType` is read-only. Attributes set
 * each property's category, order and description text, and the class-level converter controls how
 * the grid presents the object.
 */
using System;
using System.ComponentModel;
using System.Windows.Markup;

using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.DeviceManager.ObvaRoProperties.Attributes;
using ObvaRo.Usb.Rp2040;

namespace ObvaRo.DeviceManager.ObvaRoPicoUi {
	[TypeConverter(typeof(PropertiesDeluxeTypeConverter))]
	[DefaultProperty("Name")]
	public class RrPicoProperties {
        protected ObvaRoPico rrPico;
        protected ObvaRoRp2040UsbLocationInfo rrPicoLocationInfo;

		public event Action PropertyChanged;

        public RrPicoProperties(ObvaRoRp2040UsbLocationInfo rrPicoLocationInfo) {
			this.rrPicoLocationInfo = rrPicoLocationInfo;
            // The `as` cast leaves `rrPico` null when the location's device is of another type.
            rrPico = rrPicoLocationInfo.GetObvaRo() as ObvaRoPico;
		}

		#region Category 1
		[Description("User defined name for the device.")]
		[CustomSortedCategory("ID", 1, 2)]
		[PropertyOrder(1)]
		public string Name {
			get { return rrPicoLocationInfo.Name; }
			set {
				rrPicoLocationInfo.Name = value;
				OnPropertyChanged();
			}
		}

		[Description("Device description e.g. 'Rack 3 STB monitor unit'.")]
		[CustomSortedCategory("ID", 1, 2)]
		[PropertyOrder(2)]
		public string Description {
			get { return rrPicoLocationInfo.Description; }
			set {
				rrPicoLocationInfo.Description = value;
				OnPropertyChanged();
			}
		}
		#endregion

		#region Category2
		[DisplayName("Device Type")]
		[Description("The type of device.")]
		[CustomSortedCategory("Device Information", 2, 2)]
		[PropertyOrder(1)]
		public string DeviceType {
			get {
                // Locations whose `RRType` is not recognised as this device type show "Unknown"
                // instead of the product name.
                if (!ObvaRoRp2040UsbLocationInfo.IsObvaRoPico(rrPicoLocationInfo.RRType))
                    return "Unknown";
                return rrPicoLocationInfo.ProductName;
			}
		}
		#endregion

	/// <summary>
	/// The event carries no arguments, so subscribers must re-read whichever property they need.
	/// </summary>
	protected void OnPropertyChanged() {
			if(PropertyChanged != null)
				PropertyChanged();
		}
	}

}
