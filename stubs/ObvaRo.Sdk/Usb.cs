// Stands in for the device SDK's USB layer (XMOS USB devices, hot-plug events) and the ObvaRo Pico (RP2040) types.
using System;
using System.Text;
using ObvaRo.Control;
using ObvaRo.ObvaRo3;
using ObvaRo.Simulation;

namespace ObvaRo.USB
{
    public static class UsbDeviceFactory
    {
        private static readonly UsbHotPlugHandler Handler = new UsbHotPlugHandler();

        /// <summary>Reports XMOS USB devices (ObvaRo-X, module adaptor) plugged in or out (added to or removed from the devices file).</summary>
        public static UsbHotPlugHandler UsbHotplugHandler
        {
            get
            {
                SimDevices.EnsureLoaded();
                return Handler;
            }
        }
    }

    public class UsbHotPlugHandler
    {
        public enum DevicePlugEventEnum { DeviceAttached, DeviceDetached }

        public class UsbPlugHandlerEventArgs : EventArgs
        {
            public DevicePlugEventEnum plugEventType;
            public int deviceSerialNumber;
        }

        public event EventHandler<UsbPlugHandlerEventArgs> UsbPlugEvent;

        internal void Raise(bool attached, int serialNumber) =>
            UsbPlugEvent?.Invoke(this, new UsbPlugHandlerEventArgs
            {
                plugEventType = attached ? DevicePlugEventEnum.DeviceAttached : DevicePlugEventEnum.DeviceDetached,
                deviceSerialNumber = serialNumber
            });
    }
}

namespace ObvaRo.USB.Xmos
{
    /// <summary>A device on the XMOS USB interface, known by its serial number.</summary>
    public abstract class XmosUsbLocationInfo : LocationInfo
    {
        internal XmosUsbLocationInfo(SimDevice sim, ObvaRoType type) : base(sim, type)
        {
        }
    }
}

namespace ObvaRo.Usb.Xmos
{
    /// <summary>An XMOS USB device; ResetDevice reboots it.</summary>
    public abstract class XmosUsbDevice : DeviceBase
    {
        internal XmosUsbDevice(LocationInfo location) : base(location)
        {
        }
    }
}

namespace ObvaRo.ObvaRo4.Usb.ObvaRoPico
{
    public class ObvaRoPico : DeviceBase, IObvaRo3
    {
        internal ObvaRoPico(LocationInfo location) : base(location)
        {
        }

        public string GlobalName { set => SetGlobalName(Encoding.ASCII.GetBytes(value)); }
    }

    public class ObvaRoPicoException : Exception
    {
        public ObvaRoPicoException(string message) : base(message)
        {
        }
    }
}

namespace ObvaRo.Usb.Rp2040
{
    public class ObvaRoRp2040UsbLocationInfo : LocationInfo
    {
        internal ObvaRoRp2040UsbLocationInfo(SimDevice sim) : base(sim, ObvaRoType.ObvaRoPico)
        {
        }

        public static bool IsObvaRoPico(ObvaRoType type) => type == ObvaRoType.ObvaRoPico;

        internal override DeviceBase CreateDevice() => new global::ObvaRo.ObvaRo4.Usb.ObvaRoPico.ObvaRoPico(this);
    }
}
