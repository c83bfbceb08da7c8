// Stands in for the device SDK's core types (namespace ObvaRo): device locations, the device interface, product and device information.
using System;
using ObvaRo.Control;
using ObvaRo.Simulation;
using ObvaRo.StreamIO;

namespace ObvaRo
{
    /// <summary>Where a device was found. Name and description are the device's own (shared by every location of it),
    /// factory mode is the mode it was found in; the device objects got from a location act on the simulated device it points at.</summary>
    public abstract class LocationInfo
    {
        public enum ObvaRoType
        {
            RR1, ObvaRo3, IrNetBoxMkI, IrNetBoxMkII, IrNetBoxMkIII, IrNetBoxMkIIIUsb, ObvaRo4x,
            ObvaRoXUsb, ObvaRoXIp, ObvaRo4xUsbAndObvaRo4XIp, ModuleAdaptor, ObvaRoPico
        }

        private DeviceBase device;

        internal LocationInfo(SimDevice sim, ObvaRoType type)
        {
            Sim = sim;
            RRType = type;
            IsFactoryMode = sim.IsFactoryMode;
        }

        internal SimDevice Sim { get; }

        internal DeviceBase RrX { get; set; }   // the ObvaRoX of this location (ObvaRoX.GetInstance)

        public ObvaRoType RRType { get; }

        public string Name { get => Sim.Name; set => Sim.Name = value; }

        public string Description { get => Sim.Description; set => Sim.Description = value; }

        public int SerialNumber => Sim.SerialNumber;

        public virtual bool IsFactoryMode { get; set; }

        public string ProductName
        {
            get
            {
                switch (RRType)
                {
                    case ObvaRoType.RR1: return "XPort (ObvaRo-1 configuration)";
                    case ObvaRoType.ObvaRo3: return "ObvaRo-3";
                    case ObvaRoType.IrNetBoxMkI: return "irNetBox MK-I";
                    case ObvaRoType.IrNetBoxMkII: return "irNetBox MK-II";
                    case ObvaRoType.IrNetBoxMkIII: return "irNetBox MK-III";
                    case ObvaRoType.IrNetBoxMkIIIUsb: return "irNetBox MK-III USB";
                    case ObvaRoType.ObvaRo4x: return "irNetBox MK-IV";
                    case ObvaRoType.ModuleAdaptor: return "Module Adaptor";
                    case ObvaRoType.ObvaRoPico: return "ObvaRo Pico";
                    default: return "ObvaRo-X";
                }
            }
        }

        /// <summary>USB devices: the serial number; network devices: the IP address.</summary>
        public virtual string GetUniqueKey() => SerialNumber.ToString();

        /// <summary>The device object of this location (one per location).</summary>
        public IObvaRo GetObvaRo()
        {
            lock (this)
                return device ?? (device = CreateDevice());
        }

        internal abstract DeviceBase CreateDevice();

        /// <summary>The simulated device, if it can be reached at this location now; else null.</summary>
        internal virtual SimDevice Find() => Sim.Present ? Sim : null;

        internal virtual string Where => Name;

        internal SimDevice Resolve() => Find() ?? throw new StreamIOTimeoutException($"No response from {Where}: the device is not available.");

        public static bool IsMKI(ObvaRoType t) => t == ObvaRoType.IrNetBoxMkI;

        public static bool IsMKII(ObvaRoType t) => t == ObvaRoType.IrNetBoxMkII;

        public static bool IsMKIII(ObvaRoType t) => t == ObvaRoType.IrNetBoxMkIII || t == ObvaRoType.IrNetBoxMkIIIUsb;

        public static bool IsMKIV(ObvaRoType t) => t == ObvaRoType.ObvaRo4x;

        public static bool IsObvaRo3(ObvaRoType t) => t == ObvaRoType.ObvaRo3;

        public static bool IsObvaRo4(ObvaRoType t) => IsMKI(t) || IsMKII(t) || IsMKIII(t) || IsMKIV(t);

        public static bool IsObvaRoX(ObvaRoType t) => t == ObvaRoType.ObvaRoXUsb || t == ObvaRoType.ObvaRoXIp || t == ObvaRoType.ObvaRo4xUsbAndObvaRo4XIp;

        public static bool IsObvaRoX_USB(ObvaRoType t) => t == ObvaRoType.ObvaRoXUsb;

        public static bool IsUSB(ObvaRoType t) => t == ObvaRoType.ObvaRo3 || t == ObvaRoType.IrNetBoxMkIIIUsb || t == ObvaRoType.ObvaRoXUsb
                                                  || t == ObvaRoType.ModuleAdaptor || t == ObvaRoType.ObvaRoPico;
    }

    public interface IObvaRo : IDisposable
    {
        LocationInfo LocationInformation { get; }

        DeviceInfo DeviceInformation { get; }

        string FirmwareVersion { get; }

        void Connect();

        void Disconnect();

        bool IsConnected();
    }

    public class ProductDescriptor
    {
        public enum ProductId
        {
            UNKNOWN = 0, USB_TIRX = 1, STM32F = 2, ETHERNET_LC = 3, RR31_MK_III = 4, RR31_III_BT = 5,
            RR_MKV = 6, RR_MKV_BLUETOOTH = 7, RF = 8, BT = 9, RF4CE_X = 10, Bluetooth_X = 11, RR_X = 12, MODULE_ADAPTOR = 13
        }

        internal ProductDescriptor(ProductId pid, Version version)
        {
            Pid = pid;
            Version = version;
        }

        public ProductId Pid { get; }

        public Version Version { get; }
    }

    /// <summary>What the device reports about itself; a device in factory mode reports product version 0.0.</summary>
    public class DeviceInfo
    {
        public enum MicroTypeEnum { Application, Bootloader, CopyFirmwareToTarget }

        internal DeviceInfo(SimDevice sim)
        {
            ProductDescriptor = new ProductDescriptor(sim.ProductId, sim.IsFactoryMode ? new Version(0, 0) : sim.ProductVersion);
            MicroType = sim.MicroType;
            SerialNumber = sim.SerialNumber;
        }

        public ProductDescriptor ProductDescriptor { get; }

        public MicroTypeEnum MicroType { get; }

        public int SerialNumber { get; }
    }
}
