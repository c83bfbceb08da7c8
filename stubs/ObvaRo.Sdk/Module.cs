// Stands in for the device SDK's module types: the module adaptor and the module boards of adaptors, XS and ObvaRo-X.
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Control;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module;
using ObvaRo.Simulation;
using ObvaRo.USB.Xmos;
using ObvaRo.Usb.Xmos;

namespace ObvaRo.Module
{
    public enum ModuleType { XMOS, TI_TIVA, STM32 }

    public interface IModuleBoard
    {
        int PositionId { get; }

        string FirmwareVersion { get; }

        DeviceInfo DeviceInformation { get; }

        ModuleType ModuleType { get; }
    }

    /// <summary>A USB module adaptor; its modules are reached through the module host protocol.</summary>
    public class ModuleAdaptor : XmosUsbDevice, IModuleHost
    {
        internal ModuleAdaptor(LocationInfo location) : base(location)
        {
        }

        public static List<LocationInfo> FindDevices() =>
            SimDevices.Present.Where(d => d.Kind == "ModAdaptor").Select(d => (LocationInfo)new ModuleAdaptorLocationInfo(d)).ToList();

        public ModuleHostProtocolHandler ModuleHostProtocolHandler => Sim.ModuleHost;

        public bool ResetModule(int moduleId, bool factory) => Sim.ResetModule(moduleId, factory);
    }

    public class ModuleAdaptorLocationInfo : XmosUsbLocationInfo
    {
        internal ModuleAdaptorLocationInfo(SimDevice sim) : base(sim, ObvaRoType.ModuleAdaptor)
        {
        }

        internal override DeviceBase CreateDevice() => new ModuleAdaptor(this);
    }
}

namespace ObvaRo.ModuleApi.Module
{
    /// <summary>What a module with a TI CC co-processor reports, read once: set IsPopulated to false to have it read again.</summary>
    public class TiXsModuleDeviceInfo : DeviceInfo
    {
        internal TiXsModuleDeviceInfo(SimDevice module) : base(module)
        {
            TiFirmwareVersion = module.TiCcFirmwareVersion;
            IsPopulated = true;
        }

        public bool IsPopulated { get; set; }

        public string TiFirmwareVersion { get; }
    }
}

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE
{
    /// <summary>A module board (RF4CE, and the base of the other TI module boards).</summary>
    public class TIRF4CE : IModuleBoard
    {
        private readonly SimDevice sim;
        private DeviceInfo info;

        internal TIRF4CE(SimDevice module)
        {
            sim = module;
        }

        public int PositionId => sim.PositionId;

        public string FirmwareVersion => sim.FirmwareVersion;

        public ModuleType ModuleType => sim.ModuleType;

        public bool IsFactoryMode => sim.IsFactoryMode;

        /// <summary>A TiXsModuleDeviceInfo for a module with a TI CC co-processor.</summary>
        public DeviceInfo DeviceInformation =>
            info != null && (info as TiXsModuleDeviceInfo)?.IsPopulated != false ? info
            : info = sim.TiCcFirmwareVersion != null ? new TiXsModuleDeviceInfo(sim) : new DeviceInfo(sim);
    }
}

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    public class TIDualBluetooth : global::ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.TIRF4CE
    {
        internal TIDualBluetooth(SimDevice module) : base(module)
        {
        }
    }
}
