// Stands in for the devices themselves: the in-memory state of one simulated device, first read from the devices file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using ObvaRo.Module;
using ObvaRo.ObvaRo4.DotNet;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.Simulation
{
    /// <summary>One simulated device (or module of a module adaptor / XS / ObvaRo-X). Every device object for it
    /// works on this state, which lives as long as the program.</summary>
    public partial class SimDevice
    {
        internal static readonly string[] Kinds = { "RR3", "XPort", "MK3USB", "XS", "RRXUSB", "RRXIP", "ModAdaptor" };

        internal SimDevice(JObject o, SimDevice parent)
        {
            Kind = parent == null ? (string)o["kind"] : "Module";
            if (!Kinds.Contains(Kind) && parent == null) throw new InvalidDataException($"Unknown device kind \"{Kind}\".");
            SerialNumber = (int?)o["serial"] ?? throw new InvalidDataException("Every device needs a \"serial\".");
            Name = (string)o["name"] ?? $"{Kind} {SerialNumber}";
            Description = (string)o["description"] ?? "";
            FirmwareVersion = (string)o["firmwareVersion"] ?? "1.0.0 (c) ObvaRo Ltd";
            IsFactoryMode = (bool?)o["factoryMode"] ?? false;
            ProductId = Get(o, "productId", ProductDescriptor.ProductId.UNKNOWN);
            ProductVersion = Version.Parse((string)o["productVersion"] ?? "1.0");
            MicroType = Get(o, "microType", DeviceInfo.MicroTypeEnum.Application);
            if (o["ip"] != null) IPAddress = NetConfig.CheckLoopback(IPAddress.Parse((string)o["ip"]));
            MACAddress = o["mac"] != null ? NetConfig.ParseMac((string)o["mac"])
                                          : new byte[] { 0x00, 0x20, 0x4A, (byte)(SerialNumber >> 16), (byte)(SerialNumber >> 8), (byte)SerialNumber };
            IpAssignment = (bool?)o["dhcp"] == true ? (byte)1 : (byte)0;
            SubnetMask = IPAddress.Parse((string)o["subnetMask"] ?? "255.255.255.0");
            Gateway = IPAddress.Parse((string)o["gateway"] ?? "127.0.0.1");
            switch (Kind)
            {
                case "RR3": RRType = LocationInfo.ObvaRoType.ObvaRo3; break;
                case "XPort": RRType = Get(o, "rrType", LocationInfo.ObvaRoType.IrNetBoxMkIII); break;
                case "MK3USB": RRType = LocationInfo.ObvaRoType.IrNetBoxMkIIIUsb; break;
                case "XS": RRType = LocationInfo.ObvaRoType.ObvaRo4x; break;
                case "RRXUSB": RRType = LocationInfo.ObvaRoType.ObvaRoXUsb; break;
                case "RRXIP": RRType = LocationInfo.ObvaRoType.ObvaRoXIp; break;
                case "ModAdaptor": RRType = LocationInfo.ObvaRoType.ModuleAdaptor; break;
            }
            if (IPAddress == null && (Kind == "XPort" || Kind == "XS" || Kind == "RRXIP"))
                throw new InvalidDataException($"{Name}: a {Kind} device needs an \"ip\".");
            int outputs = Kind == "XPort" || Kind == "XS" || Kind == "MK3USB" ? 16 : Kind.StartsWith("RRX") ? 4 : 1;
            OutputLevels = new int[(int?)o["outputs"] ?? outputs];
            XPortFirmware = Get(o, "xportFirmware", ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.RR4);
            XPortFirmwareInDid = (bool?)o["xportFirmwareInDid"] ?? true;
            XPortRRIDOK = (bool?)o["xportRrIdOk"] ?? true;
            XPortConfigOK = (bool?)o["xportConfigOk"] ?? true;
            CommTimeout = (bool?)o["commTimeout"] ?? false;
            PositionId = (int?)o["positionId"] ?? 0;
            ModuleType = Get(o, "moduleType", ModuleType.XMOS);
            TiCcFirmwareVersion = (string)o["tiCcFirmwareVersion"];
            foreach (var m in (o["modules"] as JArray ?? new JArray()).OfType<JObject>())
                Modules.Add(new SimDevice(m, this));
        }

        private static T Get<T>(JObject o, string key, T fallback) where T : struct =>
            o[key] == null ? fallback
            : Enum.TryParse((string)o[key], out T value) && Enum.IsDefined(typeof(T), value) ? value
            : throw new InvalidDataException($"\"{o[key]}\" is not a {key} ({string.Join(", ", Enum.GetNames(typeof(T)))}).");

        internal string Key => Kind + ":" + SerialNumber;

        /// <summary>"RR3", "XPort", "MK3USB", "XS", "RRXUSB", "RRXIP", "ModAdaptor", or "Module".</summary>
        public string Kind { get; }

        public LocationInfo.ObvaRoType RRType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int SerialNumber { get; }

        /// <summary>Where the device is on the (loopback) network; null for a device on USB only.</summary>
        public IPAddress IPAddress { get; set; }

        public byte[] MACAddress { get; }

        /// <summary>The running firmware, e.g. "2.1.0 (c) ObvaRo Ltd".</summary>
        public string FirmwareVersion { get; set; }

        public bool IsFactoryMode { get; set; }

        public ProductDescriptor.ProductId ProductId { get; }

        public Version ProductVersion { get; }

        public DeviceInfo.MicroTypeEnum MicroType { get; }

        /// <summary>Whether the device is in the devices file now (plugged in / switched on).</summary>
        public bool Present { get; internal set; } = true;

        /// <summary>Counts resets: a connection made before the last one is lost.</summary>
        public int Epoch { get; set; }

        /// <summary>The IR I/O processor does not answer until the device is reset.</summary>
        public bool CommTimeout { get; set; }

        // Modules (of a module adaptor, XS or ObvaRo-X)
        public List<SimDevice> Modules { get; } = new List<SimDevice>();

        public int PositionId { get; }

        public ModuleType ModuleType { get; }

        /// <summary>The firmware of a module's TI CC co-processor (secondary image); null for a module without one.</summary>
        public string TiCcFirmwareVersion { get; set; }

        // IR
        public int[] OutputLevels { get; }   // per port, 0 = off

        public int NumOutputs => OutputLevels.Length;

        public event EventHandler OutputsChanged;

        internal void OnOutputsChanged(object sender, EventArgs e) => OutputsChanged?.Invoke(sender, e);

        public int BlinkCount { get; set; }

        public int MaxNumLengths { get; set; } = 128;

        public int SignalMemorySize { get; set; } = 1024;

        public int ModFreqPeriodsToMeasure { get; set; } = 10;

        public int LengthMeasurementDelta { get; set; } = 3;

        public double EndOfSignalTimeout { get; set; } = 50;

        public double MinPauseSize { get; set; } = 3;

        public bool HiSpeedMode { get; set; }

        // LED, front panel, clock
        public byte[] LedColour { get; set; } = { 0, 0, 128 };

        public bool LedPulsePaused { get; set; }

        public bool LedSos { get; set; }

        public string DisplayText { get; set; } = "";

        public int IrDisplayMode { get; set; }

        public TimeSpan ClockOffset { get; set; }

        // Network
        public byte IpAssignment { get; set; }   // 0 static, 1 DHCP

        public IPAddress SubnetMask { get; set; }

        public IPAddress Gateway { get; set; }

        // XPort setup (irNetBox MK-I/II/III)
        public ObvaRo4XPortLocationInfo.XPORT_FIRMWARE XPortFirmware { get; set; }

        public bool XPortFirmwareInDid { get; set; }   // the firmware is named in the device ID the XPort announces

        public bool XPortRRIDOK { get; set; }

        public bool XPortConfigOK { get; set; }

        // MK-III global configuration
        public int ModFrequencyOffset { get; set; }

        public int LedIdleMode { get; set; }

        public bool LedIdleModeDisabled { get; set; }

        public int[] DacMapping { get; set; } = { 1024, 2048, 4095 };

        public int[] DacLimits { get; set; } = { 0, 4095 };

        /// <summary>13 bytes: IP assignment, IP address (0.0.0.0 if none), subnet mask, gateway.</summary>
        public byte[] GetNetworkProps() => NetConfig.Pack(IpAssignment, IPAddress ?? IPAddress.Any, SubnetMask, Gateway);

        /// <summary>Takes new settings at once; a static address must be a free 127.0.0.x address, DHCP keeps
        /// the address the device has (or hands it a free one).</summary>
        public void SetNetworkProps(byte[] props)
        {
            NetConfig.Unpack(props, out byte assignment, out IPAddress ip, out IPAddress mask, out IPAddress gateway);
            lock (SimDevices.Sync)
            {
                if (assignment == 0) SetStaticIp(ip);
                else SetIpAssignment(assignment);
                SubnetMask = mask;
                Gateway = gateway;
            }
        }

        public void SetIpAssignment(byte assignment)
        {
            if (assignment > 1) throw new ArgumentOutOfRangeException(nameof(assignment), assignment, "IP assignment is 0 (static) or 1 (DHCP).");
            lock (SimDevices.Sync)
            {
                IpAssignment = assignment;
                if (assignment == 1 && IPAddress == null) IPAddress = SimDevices.FreeAddress();
            }
        }

        public void SetStaticIp(IPAddress ip)
        {
            NetConfig.CheckLoopback(ip);
            lock (SimDevices.Sync)
            {
                var other = SimDevices.FindByIp(ip);
                if (other != null && other != this) throw new InvalidOperationException($"{ip} is in use by {other.Name}.");
                IpAssignment = 0;
                IPAddress = ip;
            }
        }
    }
}
