/*
 * Builds the rows of the hardware/firmware property list for each device family. The constructor
 * adds the four common device-information rows. The caller then adds its family's rows with a
 * GetXxxInfo method, which may insert an editable name row at the top and append clock, LED,
 * configuration, network and per-module rows. Labels and categories double as keys that a window
 * maps back to setting names, so their text must keep the form described on the class. A module
 * board that fails while being read leaves an error row and a ModulePropCatErrors entry instead of
 * ending the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObvaRo.DeviceManager.ObvaRo4;
using ObvaRo.DeviceManager.ObvaRoPicoUi;
using ObvaRo.DeviceManager.RRX;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;

namespace ObvaRo.DeviceManager.ObvaRoProperties
{
    /// <summary>
    /// The rows of a Hardware/Firmware Info window's property list, read from the device. A row that can be changed has a
    /// label that, upper-cased, without ':' and with '_' for ' ', is its Enums.HwFwProp name; its category likewise
    /// gives the HwFwPropCat name ("Module Information: 2" -> MODULE_INFORMATION once the position is removed).
    /// </summary>
    public class HwFwPropertyItems : ObservableCollection<RRProp>
    {
        /// <summary>
        /// Category shared by the identity, name, clock and LED rows so that they group together.
        /// </summary>
        private const string DeviceInfoCat = "Device Information";

        public HwFwPropertyItems(HwFwProperties props)
        {
            // These four rows are added for every device, before any family-specific rows.
            Add(new RRProp(DeviceInfoCat, "Device Type:", props.DeviceType));
            Add(new RRProp(DeviceInfoCat, "Serial Number:", props.SerialNumber));
            Add(new RRProp(DeviceInfoCat, "Product Version:", props.ProductVersion));
            Add(new RRProp(DeviceInfoCat, "Firmware Version:", props.FirmwareVersion));
        }

        /// <summary>Module positions whose module could not be read, with the reason; each has one row left in its category.</summary>
        public IDictionary<int, string> ModulePropCatErrors { get; } = new Dictionary<int, string>();

        public void GetRr4Info(RR4XSHwFwProperties props)
        {
            // Inserted at index 0 so that the editable name sits above the constructor's Device
            // Type row.
            Insert(0, new RRProp(DeviceInfoCat, "Global Device Name:", props.DeviceName, RRProp.PropTypeEnum.Editable));
            // The clock is read once so the time and date rows agree; "d" uses the current
            // culture's short date format.
            DateTime deviceTime = props.InitialDeviceTime;
            Add(new RRProp(DeviceInfoCat, "Device Time:", deviceTime.ToString("HH:mm:ss"), RRProp.PropTypeEnum.Time));
            Add(new RRProp(DeviceInfoCat, "Device Date:", deviceTime.ToString("d"), RRProp.PropTypeEnum.Date));
            // A button row whose value is the caption shown on the button.
            Add(new RRProp(DeviceInfoCat, "Set Clock Automatically:", "Set to PC Time", RRProp.PropTypeEnum.Button));
            GetNetworkProps(props.NetworkProps);
            GetModuleInfo(props.Modules, false);
        }

        public void GetRr4Info(RR4XPortHwFwProperties props)
        {
            // Only MK-III devices get these rows; reading any of these properties on another type
            // would dereference a null GlobalConfig.
            if (props.GlobalConfig != null)
            {
                Add(new RRProp("Global Configuration", "Modulated Frequency Offset:", props.ModFrequencyOffset, RRProp.PropTypeEnum.Editable));
                Add(new RRProp("LED Mode", "Idle Mode:", props.Led, RRProp.PropTypeEnum.Editable));
                Add(new RRProp("LED Mode", "Idle Mode Disabled:", props.LedModeDisabled, RRProp.PropTypeEnum.Editable));
                Add(new RRProp("IR Output DAC Mapping", "Low:", props.DacMappingLow, RRProp.PropTypeEnum.Editable));
                Add(new RRProp("IR Output DAC Mapping", "Medium:", props.DacMappingMedium, RRProp.PropTypeEnum.Editable));
                Add(new RRProp("IR Output DAC Mapping", "High:", props.DacMappingHigh, RRProp.PropTypeEnum.Editable));
                Add(new RRProp("IR Output DAC Limits", "Low:", props.DacLimitsLow, RRProp.PropTypeEnum.Editable));
                Add(new RRProp("IR Output DAC Limits", "High:", props.DacLimitsHigh, RRProp.PropTypeEnum.Editable));
            }
            NetworkProps networkProps = props.NetworkProps;
            // Unknown means there is no NodeSetup, as on USB, so no network rows are added.
            if (networkProps.IpAssignment != NetworkProps.IpEnum.Unknown)
            {
                GetNetworkProps(networkProps);
            }
        }

        public void GetNetworkProps(NetworkProps props)
        {
            const string cat = "Network Information";
            // Dynamic is shown as "DHCP"; any other value is shown by its enum name.
            Add(new RRProp(cat, "IP Assignment:", props.IpAssignment == NetworkProps.IpEnum.Dynamic ? "DHCP" : props.IpAssignment.ToString()));
            Add(new RRProp(cat, "IP Address:", props.IpAddress));
            Add(new RRProp(cat, "Subnet Mask:", props.SubnetMask));
            Add(new RRProp(cat, "Gateway:", props.GatewayAddress));
            Add(new RRProp(cat, "MAC Address:", props.MacAddress));
        }

        public void GetRrxInfo(RRXHwFwProperties props)
        {
            Insert(0, new RRProp(DeviceInfoCat, "Global Device Name:", props.DeviceName, RRProp.PropTypeEnum.Editable));
            Add(new RRProp(DeviceInfoCat, "Set LED Colour:", props.LedColourValue, RRProp.PropTypeEnum.ColourSlider));
            Add(new RRProp(DeviceInfoCat, "Set LED Brightness:", props.LedBrightnessValue, RRProp.PropTypeEnum.BrightnessSlider));
            GetNetworkProps(props.NetworkProps);
            GetModuleInfo(props.Modules, false);
        }

        /// <summary>The Pico window's labels have no ':' (its list triggers on them).</summary>
        public void GetRrPicoInfo(RrPicoHwFwProperties props)
        {
            // Same rows as in GetRrxInfo but without ':', and no network or module rows are added.
            Insert(0, new RRProp(DeviceInfoCat, "Global Device Name", props.DeviceName, RRProp.PropTypeEnum.Editable));
            Add(new RRProp(DeviceInfoCat, "Set LED Colour", props.LedColourValue, RRProp.PropTypeEnum.ColourSlider));
            Add(new RRProp(DeviceInfoCat, "Set LED Brightness", props.LedBrightnessValue, RRProp.PropTypeEnum.BrightnessSlider));
        }

        /// <summary>
        /// One category per module board. Download buttons go to the production programmed modules (TI RF4CE and TI dual
        /// Bluetooth), or to every module when <paramref name="anyModule"/> is set (module adaptor).
        /// </summary>
        public void GetModuleInfo(IEnumerable<IModuleBoard> modules, bool anyModule)
        {
            foreach (IModuleBoard module in modules)
            {
                // Built outside the try so its PositionId is available to the error path; an
                // exception thrown here is not caught and ends the whole list.
                var mp = new ModuleProperties(module);
                string cat = $"Module Information: {mp.PositionId}";
                // Rows are collected locally and added only after the try, so a failing module
                // contributes either all its rows or just the error row, never a partial set.
                var rows = new List<RRProp>();
                try
                {
                    // XMOS and TI_TIVA get readable names, and other types use their enum name.
                    // The chip name prefixes the firmware labels, for example "TI TIVA Firmware
                    // Version:".
                    string chip = mp.ModuleType == ModuleType.XMOS ? "XMOS" : mp.ModuleType == ModuleType.TI_TIVA ? "TI TIVA" : mp.ModuleType.ToString();
                    bool hasTiCc = module.DeviceInformation is TiXsModuleDeviceInfo;
                    // Outside module-adaptor mode, only TI RF4CE and TI dual Bluetooth boards get
                    // download buttons.
                    bool updatable = anyModule || module is TIRF4CE || module is TIDualBluetooth;
                    rows.Add(new RRProp(cat, "Module Type:", mp.ModuleType));
                    rows.Add(new RRProp(cat, "Serial Number:", mp.SerialNumber));
                    rows.Add(new RRProp(cat, $"{chip} Firmware Version:", mp.FirmwareVersion));
                    if (updatable)
                    {
                        rows.Add(new RRProp(cat, $"{chip} Firmware Download:", "Install...", RRProp.PropTypeEnum.Button));
                    }
                    // Boards with TiXsModuleDeviceInfo carry a second TI CC firmware with its own
                    // version row and, when updatable, its own download button.
                    if (hasTiCc)
                    {
                        rows.Add(new RRProp(cat, "TI CC Firmware Version:", mp.TiCcFirmwareVersion));
                        if (updatable)
                        {
                            rows.Add(new RRProp(cat, "TI CC Firmware Download:", "Install...", RRProp.PropTypeEnum.Button));
                        }
                    }
                }
                catch (Exception e)
                {
                    // When two boards report the same position, the later message replaces the
                    // earlier one.
                    ModulePropCatErrors[mp.PositionId] = e.Message;
                    rows = new List<RRProp> { new RRProp(cat, "Error:", e.Message) };
                }
                // Rows are appended in board order, giving one category per PositionId.
                rows.ForEach(Add);
            }
        }
    }
}
