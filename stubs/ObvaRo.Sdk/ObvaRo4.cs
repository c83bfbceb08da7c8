// Stands in for the device SDK's irNetBox (ObvaRo4) types: XPort (MK-I/II/III), XS (MK-IV), USB MK-III; devices are simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObvaRo.Control;
using ObvaRo.IROutput;
using ObvaRo.Module;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.Simulation;
using ObvaRo.StreamIO;

namespace ObvaRo.ObvaRo4
{
    public interface IObvaRo4 : IObvaRo3
    {
        /// <summary>Raised with IROutputChangedEventArgs (the outputs now enabled) after each change.</summary>
        event EventHandler IROutputsChanged;

        int NumIROutputs { get; }

        IEnumerable<OutputPort> EnabledIROutputs { get; }

        /// <summary>Port 1..NumIROutputs, power level 1..100.</summary>
        void EnableIROutput(int port, int powerLevel);

        void DisableIROutput(int port);

        void SetAllIROutputsEnabled(bool enabled);
    }

    /// <summary>irNetBox MK-IV (XS): front panel, clock, name, modules, network settings.</summary>
    public interface IObvaRo4_IV : IObvaRo4
    {
        void DisplayText(string text);

        void ClearDisplayText();

        void ResetDevice(bool factory);

        void SetGlobalName(byte[] name);

        List<IModuleBoard> GetModuleBoards();

        byte[] NetworkProps { get; set; }

        void SetIpAssignment(byte assignment);

        string GetMACAddress();

        byte[] Clock { get; set; }

        int IrDisplayMode { get; set; }
    }

    /// <summary>irNetBox MK-I/II/III (XPort, USB): reset and the MK-III global configuration.</summary>
    public interface IObvaRo4_III : IObvaRo4
    {
        void ResetDevice(bool factory);

        int ModFrequencyOffset { get; set; }

        int LedIdleMode { get; set; }

        bool LedIdleModeDisabled { get; set; }

        int[] DacMapping { get; set; }

        int[] DacLimits { get; set; }
    }

    public class ObvaRo4CommTimeoutException : Exception
    {
        public ObvaRo4CommTimeoutException(string message) : base(message)
        {
        }
    }

    public class ObvaRo4SIORemoteException : Exception
    {
        public ObvaRo4SIORemoteException(string message) : base(message)
        {
        }
    }

    public class RR4NotAvailableException : Exception
    {
        public RR4NotAvailableException(string message) : base(message)
        {
        }
    }
}

namespace ObvaRo.ObvaRo4.StreamIO
{
    /// <summary>An irNetBox link; after a reset it is made again when the device answers, unless retry polling is off.</summary>
    public abstract class ObvaRo4StreamIOImpl : DeviceBase, IObvaRo4
    {
        private bool retryDisabled;

        protected ObvaRo4StreamIOImpl(LocationInfo location) : base(location)
        {
        }

        protected override bool RetryPolling => !retryDisabled;

        public void DisableRetryPolling(bool disable) => retryDisabled = disable;
    }
}

namespace ObvaRo.ObvaRo4.StreamIO.IP
{
    public abstract class ObvaRo4IPStreamIO : ObvaRo4StreamIOImpl
    {
        protected ObvaRo4IPStreamIO(LocationInfo location) : base(location)
        {
        }

        public static List<LocationInfo> FindDevices() => FindDevices(true).ToList();

        /// <summary>The devices on the network; rrOnly leaves out XPorts not known to belong to an irNetBox.</summary>
        public static IEnumerable<LocationInfo> FindDevices(bool rrOnly) =>
            SimDevices.Present.Select(d => LocationOf(d)).Where(l => l != null && (!rrOnly || IsObvaRo(l))).ToList();

        /// <summary>The device at the address (null if rrOnly and it is not known to be an irNetBox).</summary>
        public static LocationInfo GetLocationInfoFromIpAddress(IPAddress ipAddress, bool rrOnly)
        {
            var location = LocationOf(SimDevices.FindByIp(ipAddress)) ?? throw new StreamIOTimeoutException($"No response from {ipAddress}.");
            return !rrOnly || IsObvaRo(location) ? location : null;
        }

        /// <summary>Gives the network device with this MAC address the static (127.0.0.x) address.</summary>
        public static void SetIPAddressViaMAC(byte[] macAddress, IPAddress ipAddress)
        {
            var device = SimDevices.FindByMac(macAddress)
                         ?? throw new StreamIOTimeoutException($"No device answered to MAC address {Util.IpUtils.MacAddrBytesToStr(macAddress)}.");
            if (device.Kind != "XPort" && device.Kind != "XS" && !device.Kind.StartsWith("RRX"))
                throw new InvalidOperationException($"{device.Name} is not a network device.");
            device.SetStaticIp(ipAddress);
        }

        private static bool IsObvaRo(LocationInfo l) =>
            !(l is ObvaRo4XPortLocationInfo x) || x.Sim.XPortFirmware != ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.UNKNOWN;

        private static ObvaRo4IpLocationInfo LocationOf(SimDevice d)
        {
            if (d?.IPAddress == null) return null;
            switch (d.Kind)
            {
                case "XPort": return new ObvaRo4XPortLocationInfo(d);
                case "XS": return new ObvaRo4XSLocationInfo(d);
                case "RRXIP":
                case "RRXUSB": return new ObvaRoXIpLocationInfo(d);
                default: return null;
            }
        }
    }

    /// <summary>A device on the network, found at IPAddress; reached again by its address or by its MAC address.</summary>
    public abstract class ObvaRo4IpLocationInfo : LocationInfo
    {
        public enum RESOLVE { IP_ADDRESS, MAC_ADDRESS }

        internal ObvaRo4IpLocationInfo(SimDevice sim, IPAddress ip, ObvaRoType type) : base(sim, type)
        {
            IPAddress = ip;
        }

        public IPAddress IPAddress { get; }

        public byte[] MACAddress => Sim.MACAddress;

        public RESOLVE ResolveMethod { get; set; }

        public override string GetUniqueKey() => IPAddress.ToString();

        internal override string Where => IPAddress.ToString();

        internal override SimDevice Find()
        {
            var found = ResolveMethod == RESOLVE.MAC_ADDRESS ? SimDevices.FindByMac(Sim.MACAddress) : SimDevices.FindByIp(IPAddress);
            return found == Sim ? found : null;
        }
    }
}

namespace ObvaRo.ObvaRo4.StreamIO.XPort
{
    public class ObvaRo4XPort : ObvaRo4IPStreamIO, IObvaRo4_III
    {
        internal ObvaRo4XPort(LocationInfo location) : base(location)
        {
        }

        /// <summary>Whether the locations of XPort irNetBoxes report the factory mode of the device (else never).</summary>
        public static bool DoFactoryCheck { get; set; } = true;

        public override void Connect()
        {
            var sim = Sim;
            if (!sim.XPortConfigOK || !LocationInfo.IsObvaRo4(sim.RRType))
                throw new StreamIOException($"The XPort at {((ObvaRo4IpLocationInfo)LocationInformation).IPAddress} is not configured for irNetBox operation.");
            base.Connect();
        }
    }

    public class ObvaRo4XPortLocationInfo : ObvaRo4IpLocationInfo
    {
        public enum XPORT_FIRMWARE { NONE, UNKNOWN, RR1, RR1_PLUS, RR4 }

        internal ObvaRo4XPortLocationInfo(SimDevice sim) : base(sim, sim.IPAddress, sim.RRType)
        {
            XPortFirmwareVersion = sim.XPortFirmwareInDid ? sim.XPortFirmware : XPORT_FIRMWARE.NONE;
        }

        /// <summary>The XPort with this MAC address, as now configured.</summary>
        public ObvaRo4XPortLocationInfo(byte[] mac, IPAddress ip, string xportFirmware, ObvaRoType type)
            : base(SimDevices.FindByMac(mac) ?? throw new StreamIOTimeoutException($"No XPort at {ip}."), ip, type)
        {
            XPortFirmwareVersion = Enum.TryParse(xportFirmware, out XPORT_FIRMWARE fw) ? fw : XPORT_FIRMWARE.UNKNOWN;
        }

        /// <summary>As named in the device ID the XPort announces (NONE for old ones).</summary>
        public XPORT_FIRMWARE XPortFirmwareVersion { get; }

        public override bool IsFactoryMode
        {
            get => ObvaRo4XPort.DoFactoryCheck && base.IsFactoryMode;
            set => base.IsFactoryMode = value;
        }

        internal override DeviceBase CreateDevice() => new ObvaRo4XPort(this);
    }

    /// <summary>The setup of the XPort of an irNetBox, read by GetSetupData.</summary>
    public class NodeSetup
    {
        private readonly ObvaRo4XPortLocationInfo location;
        private SimDevice xport;

        public NodeSetup(ObvaRo4XPortLocationInfo location)
        {
            this.location = location;
        }

        private SimDevice XPort => xport ?? throw new InvalidOperationException("The XPort setup has not been read.");

        public void GetSetupData()
        {
            xport = location.Find() ?? throw new StreamIOTimeoutException($"No response from the XPort at {location.IPAddress}.");
            ConfigOK = xport.XPortConfigOK && LocationInfo.IsObvaRo4(xport.RRType);
            XPortFirmware = xport.XPortFirmware;
            XPortRRIDOK = xport.XPortRRIDOK;
        }

        /// <summary>The XPort is set up for an irNetBox.</summary>
        public bool ConfigOK { get; private set; }

        public ObvaRo4XPortLocationInfo.XPORT_FIRMWARE XPortFirmware { get; private set; }

        /// <summary>The XPort answered the irNetBox ID test on its TCP listen port.</summary>
        public bool XPortRRIDOK { get; private set; }

        /// <summary>Sets the XPort up for an irNetBox MK-I, MK-II or MK-III; the XPort restarts.</summary>
        public void SetConfiguration(LocationInfo.ObvaRoType type)
        {
            if (!(LocationInfo.IsMKI(type) || LocationInfo.IsMKII(type) || type == LocationInfo.ObvaRoType.IrNetBoxMkIII))
                throw new ArgumentException($"An XPort cannot be set up as {type}.", nameof(type));
            var x = XPort;
            x.RRType = type;
            x.XPortConfigOK = true;
            x.XPortFirmwareInDid = true;
            x.Epoch++;
            ConfigOK = true;
        }

        /// <summary>Restarts the XPort: connections to the irNetBox are lost.</summary>
        public void ResetNode() => XPort.Epoch++;

        /// <summary>The XPort's network settings, 13 bytes as for the devices (assignment, IP, mask, gateway).</summary>
        public byte[] NetworkProps { get => XPort.GetNetworkProps(); set => XPort.SetNetworkProps(value); }

        public void SetIpAssignment(byte assignment) => XPort.SetIpAssignment(assignment);
    }
}

namespace ObvaRo.ObvaRo4.StreamIO.XS
{
    public class ObvaRo4XS : ObvaRo4IPStreamIO, IObvaRo4_IV, ObvaRo.Module.IModuleHost
    {
        internal ObvaRo4XS(LocationInfo location) : base(location)
        {
        }

        public ObvaRo.Module.ModuleHostProtocolHandler ModuleHostProtocolHandler => Sim.ModuleHost;

        public bool ResetModule(int moduleId, bool factory) => Sim.ResetModule(moduleId, factory);
    }

    public class ObvaRo4XSLocationInfo : ObvaRo4IpLocationInfo
    {
        internal ObvaRo4XSLocationInfo(SimDevice sim) : base(sim, sim.IPAddress, ObvaRoType.ObvaRo4x)
        {
        }

        internal override DeviceBase CreateDevice() => new ObvaRo4XS(this);
    }
}

namespace ObvaRo.ObvaRo4.USB
{
    public class ObvaRo4USBImpl : ObvaRo4StreamIOImpl, IObvaRo4_III
    {
        internal ObvaRo4USBImpl(LocationInfo location) : base(location)
        {
        }

        public void Reset() => ResetDevice(false);
    }

    public class ObvaRo4USBLocationInfo : LocationInfo
    {
        internal ObvaRo4USBLocationInfo(SimDevice sim) : base(sim, ObvaRoType.IrNetBoxMkIIIUsb)
        {
        }

        internal override DeviceBase CreateDevice() => new ObvaRo4USBImpl(this);
    }
}

namespace ObvaRo.ObvaRo4.DotNet
{
    /// <summary>The 13-byte network settings block of the devices and MAC address text.</summary>
    internal static class NetConfig
    {
        internal static byte[] Pack(byte assignment, IPAddress ip, IPAddress mask, IPAddress gateway) =>
            new[] { assignment }.Concat(ip.GetAddressBytes()).Concat(mask.GetAddressBytes()).Concat(gateway.GetAddressBytes()).ToArray();

        internal static void Unpack(byte[] block, out byte assignment, out IPAddress ip, out IPAddress mask, out IPAddress gateway)
        {
            if (block == null || block.Length != 13)
                throw new ArgumentException("Network settings are 13 bytes: assignment, IP address, subnet mask, gateway.");
            assignment = block[0];
            ip = new IPAddress(block.Skip(1).Take(4).ToArray());
            mask = new IPAddress(block.Skip(5).Take(4).ToArray());
            gateway = new IPAddress(block.Skip(9).Take(4).ToArray());
        }

        internal static IPAddress CheckLoopback(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            if (b.Length != 4 || b[0] != 127 || b[1] != 0 || b[2] != 0)
                throw new ArgumentException($"{ip} is not a 127.0.0.x address: the simulated devices use loopback addresses only.");
            return ip;
        }

        internal static byte[] ParseMac(string mac)
        {
            var parts = mac.Split(':', '-');
            if (parts.Length != 6) throw new FormatException($"\"{mac}\" is not a MAC address.");
            return parts.Select(p => Convert.ToByte(p, 16)).ToArray();
        }
    }
}
