/*
 * Gives read-only access to a module board's position, firmware, serial, type and factory-mode
 * state, read live from the board on each access.
 */
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;

namespace ObvaRo.DeviceManager.ObvaRoProperties {
    public class ModuleProperties {
        internal IModuleBoard module;

        public ModuleProperties(IModuleBoard mod) {
            module = mod;
        }

        internal int PositionId => module.PositionId;

        internal string FirmwareVersion => module.FirmwareVersion;

        internal int SerialNumber => module.DeviceInformation.SerialNumber;

        internal ModuleType ModuleType => module.ModuleType;

        /// <summary>
        /// Hard cast: throws InvalidCastException for any board that is not a TIRF4CE.
        /// </summary>
        internal bool IsFactoryMode => ((TIRF4CE) module).IsFactoryMode;

        internal string TiCcFirmwareVersion
        {
            get
            {
                // Device info of another type, or null, yields "Unknown" rather than an exception.
                if (module.DeviceInformation is ObvaRo.ModuleApi.Module.TiXsModuleDeviceInfo dev)
                    return dev.TiFirmwareVersion;

                return "Unknown";
            }
        }


    }
}
