/*
 * Exposes the application's saved user settings as typed properties for the options dialog. On
 * construction, when the UpdateSettings flag is set, it carries values over from a previous
 * install with Upgrade, then clears the flag and saves. Each property looks up its value by string
 * key in Settings.Default, and every setter saves at once, so a change persists without a separate
 * commit step.
 */
using System;
using ObvaRo.DeviceManager.Properties;

namespace ObvaRo.DeviceManager
{
    public class OptionValues
    {
        public enum FwUpdateSourceType
        {
            DIRECTORY,
            URL
        }

        public OptionValues()
        {
            if (!Settings.Default.UpdateSettings)
            {
                return;
            }
            // Upgrade copies the previous version's saved values into the current settings;
            // clearing the flag and saving means later constructions skip this step.
            Settings.Default.Upgrade();
            Settings.Default.UpdateSettings = false;
            Settings.Default.Save();
        }

        public bool NonRRSearch
        {
            get => Convert.ToBoolean(Settings.Default["InitialSettingNonRRSearch"]);
            set
            {
                Settings.Default["InitialSettingNonRRSearch"] = value;
                Settings.Default.Save();
            }
        }

        public bool AllowXRR4TypeChange
        {
            get => Convert.ToBoolean(Settings.Default["InitialSettingTypeChange"]);
            set
            {
                Settings.Default["InitialSettingTypeChange"] = value;
                Settings.Default.Save();
            }
        }

        public FwUpdateSourceType FwUpdateSource
        {
            // The setter stores the enum as an int and the getter unboxes it straight to the enum,
            // so the stored value must be a boxed int, with 0 for DIRECTORY and 1 for URL.
            get => (FwUpdateSourceType)Settings.Default["InitialSettingFwUpdateSource"];
            set
            {
                Settings.Default["InitialSettingFwUpdateSource"] = (int)value;
                Settings.Default.Save();
            }
        }

        public bool UsbOnlySearch
        {
            get => Convert.ToBoolean(Settings.Default["InitialSettingUsbOnlySearch"]);
            set
            {
                Settings.Default["InitialSettingUsbOnlySearch"] = value;
                Settings.Default.Save();
            }
        }
    }
}
