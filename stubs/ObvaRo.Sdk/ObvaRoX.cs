// Stands in for the device SDK's ObvaRo-X types (on USB and on the network); the devices are simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Control;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.Simulation;
using ObvaRo.USB.Xmos;
using ObvaRo.Usb.Xmos;

namespace ObvaRo.ObvaRo4.StreamIO.X
{
    public interface IObvaRoX : IObvaRo
    {
        void ResetDevice(bool factory);
    }

    public class ObvaRoX : DeviceBase, IObvaRo3, IObvaRoX, ObvaRo.Module.IModuleHost
    {
        public enum CommMethodEnum { USB, Ethernet }

        public ObvaRo.Module.ModuleHostProtocolHandler ModuleHostProtocolHandler => Sim.ModuleHost;

        public bool ResetModule(int moduleId, bool factory) => Sim.ResetModule(moduleId, factory);

        private ObvaRoX(LocationInfo location) : base(location)
        {
        }

        /// <summary>The ObvaRo-X object of a location (the same one each time).</summary>
        public static ObvaRoX GetInstance(LocationInfo location)
        {
            if (!LocationInfo.IsObvaRoX(location.RRType))
                throw new ArgumentException($"{location.Name} is not an ObvaRo-X.", nameof(location));
            lock (location)
                return (ObvaRoX)(location.RrX ?? (location.RrX = new ObvaRoX(location)));
        }

        public CommMethodEnum CommMethod => LocationInformation is ObvaRoXUsbLocationInfo ? CommMethodEnum.USB : CommMethodEnum.Ethernet;
    }

    /// <summary>An ObvaRo-X as a plain XMOS USB device (FlashLib upgrades it with ObvaRoX.GetInstance).</summary>
    public class ObvaRoXUsbDevice : XmosUsbDevice
    {
        internal ObvaRoXUsbDevice(LocationInfo location) : base(location)
        {
        }

        public static List<LocationInfo> FindDevices() =>
            SimDevices.Present.Where(d => d.Kind == "RRXUSB").Select(d => (LocationInfo)new ObvaRoXUsbLocationInfo(d)).ToList();
    }

    public class ObvaRoXUsbLocationInfo : XmosUsbLocationInfo
    {
        internal ObvaRoXUsbLocationInfo(SimDevice sim) : base(sim, ObvaRoType.ObvaRoXUsb)
        {
        }

        /// <summary>The name the device has on the USB bus.</summary>
        public string DeviceName => "ObvaRoX-" + SerialNumber;

        internal override DeviceBase CreateDevice() => new ObvaRoXUsbDevice(this);
    }

    public class ObvaRoXIpLocationInfo : ObvaRo4IpLocationInfo
    {
        internal ObvaRoXIpLocationInfo(SimDevice sim) : base(sim, sim.IPAddress, ObvaRoType.ObvaRoXIp)
        {
        }

        internal override DeviceBase CreateDevice() => ObvaRoX.GetInstance(this);
    }
}
