// Stands in for the device SDK's device control: what every device object does, on the state of its simulated device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObvaRo.IR;
using ObvaRo.IROutput;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo.ObvaRo4;
using ObvaRo.RRSystem.FlashLib;
using ObvaRo.Simulation;
using ObvaRo.Util;

namespace ObvaRo.Control
{
    /// <summary>Base of the device classes. Each call first finds the device at its location (throws
    /// StreamIOTimeoutException when it is gone); a reset of the device drops connections made before it.</summary>
    public abstract class DeviceBase : IObvaRo, IFlashLibDevice
    {
        private static readonly HashSet<DeviceBase> Connected = new HashSet<DeviceBase>();
        private readonly SimIrPort irPort;
        private bool connected;
        private int epoch;

        protected DeviceBase(LocationInfo location)
        {
            LocationInformation = location;
            irPort = new SimIrPort(this);
        }

        public LocationInfo LocationInformation { get; }

        protected SimDevice Sim => LocationInformation.Resolve();

        public DeviceInfo DeviceInformation => new DeviceInfo(Sim);

        public string FirmwareVersion => Sim.FirmwareVersion;

        // Whether a link lost by a reset is made again when the device answers (ObvaRo4StreamIOImpl).
        protected virtual bool RetryPolling => false;

        public virtual void Connect()
        {
            var sim = Sim;
            if (sim.CommTimeout)
                throw new ObvaRo4CommTimeoutException($"No response from the IR I/O processor of {sim.Name}.");
            lock (Connected)
            {
                connected = true;
                epoch = sim.Epoch;
                Connected.Add(this);
            }
        }

        public void Disconnect()
        {
            lock (Connected)
            {
                connected = false;
                Connected.Remove(this);
            }
        }

        public bool IsConnected()
        {
            var sim = LocationInformation.Find();
            lock (Connected)
            {
                if (!connected) return false;
                if (sim != null && sim.Epoch == epoch) return true;
                if (!RetryPolling)
                {
                    connected = false;
                    Connected.Remove(this);
                    return false;
                }
                if (sim == null) return false;
                epoch = sim.Epoch;
                return true;
            }
        }

        public void Dispose() => Disconnect();

        internal static void DisconnectAll()
        {
            DeviceBase[] all;
            lock (Connected) all = Connected.ToArray();
            foreach (var device in all) device.Disconnect();
        }

        public ObvaRo4ProtocolHandler.ReturnMsg SendNativeCommand(NativeMessageType cmd, byte[] data, bool waitForReply) =>
            Sim.Flash.Handle(cmd, data, waitForReply);

        /// <summary>Reboots the device (into its factory image if asked); this also resets a hung IR I/O processor.</summary>
        public void ResetDevice(bool factory = false)
        {
            var sim = Sim;
            sim.Reboot(factory);
            sim.CommTimeout = false;
            sim.Epoch++;
        }

        // --- IR input and output (IObvaRo3) ---

        private static T InRange<T>(T value, T min, T max, string name) where T : IComparable<T> =>
            value.CompareTo(min) < 0 || value.CompareTo(max) > 0
                ? throw new ArgumentOutOfRangeException(name, value, $"{name} must be from {min} to {max}.")
                : value;

        public int MaxNumLengths { get => Sim.MaxNumLengths; set => Sim.MaxNumLengths = InRange(value, 1, 255, nameof(MaxNumLengths)); }

        public int SignalMemorySize { get => Sim.SignalMemorySize; set => Sim.SignalMemorySize = InRange(value, 64, 16384, nameof(SignalMemorySize)); }

        public int ModFreqPeriodsToMeasure { get => Sim.ModFreqPeriodsToMeasure; set => Sim.ModFreqPeriodsToMeasure = InRange(value, 1, 255, nameof(ModFreqPeriodsToMeasure)); }

        public int LengthMeasurementDelta { get => Sim.LengthMeasurementDelta; set => Sim.LengthMeasurementDelta = InRange(value, 0, 255, nameof(LengthMeasurementDelta)); }

        public double EndOfSignalTimeout { get => Sim.EndOfSignalTimeout; set => Sim.EndOfSignalTimeout = InRange(value, 1.0, 1000.0, nameof(EndOfSignalTimeout)); }

        public double MinPauseSize { get => Sim.MinPauseSize; set => Sim.MinPauseSize = InRange(value, 0.0, 1000.0, nameof(MinPauseSize)); }

        public bool HiSpeedMode { get => Sim.HiSpeedMode; set => Sim.HiSpeedMode = value; }

        public void Blink() => Sim.BlinkCount++;

        public event EventHandler<SignalEventArgs> LearningSignalIn
        {
            add => irPort.LearningSignalIn += value;
            remove => irPort.LearningSignalIn -= value;
        }

        public void GetModulatedSignal(int timeout)
        {
            _ = Sim;
            irPort.GetModulatedSignal(timeout);
        }

        public void CancelSignalInput() => irPort.CancelSignalInput();

        // Whether the device sends only on outputs switched on (not so for the ObvaRo3's single output).
        protected virtual bool OutputsSwitchable => true;

        public void OutputModulatedSignal(IRPacket packet)
        {
            var sim = Sim;
            if (OutputsSwitchable && sim.OutputLevels.All(level => level == 0))
                throw new ObvaRo4SIORemoteException($"{sim.Name}: no IR output is enabled.");
            irPort.Output(packet);
        }

        // --- IR outputs (IObvaRo4, ObvaRoX) ---

        public int NumIROutputs => Sim.NumOutputs;

        public IEnumerable<OutputPort> EnabledIROutputs => EnabledOutputs(Sim);

        private static OutputList EnabledOutputs(SimDevice sim)
        {
            var list = new OutputList();
            int[] levels = sim.OutputLevels;
            for (int i = 0; i < levels.Length; i++)
                if (levels[i] > 0) list.Add(new OutputPort { PortNumber = i + 1, PowerLevel = levels[i] });
            return list;
        }

        /// <summary>Raised with IROutputChangedEventArgs whenever an output of the device changes.</summary>
        public event EventHandler IROutputsChanged
        {
            add => LocationInformation.Sim.OutputsChanged += value;
            remove => LocationInformation.Sim.OutputsChanged -= value;
        }

        public void EnableIROutput(int port, int powerLevel) => SetOutputs(port, InRange(powerLevel, 1, 100, nameof(powerLevel)));

        public void DisableIROutput(int port) => SetOutputs(port, 0);

        public void SetAllIROutputsEnabled(bool enabled) => SetOutputs(0, enabled ? 100 : 0);

        // port 0: all ports
        private void SetOutputs(int port, int level)
        {
            var sim = Sim;
            if (port != 0) InRange(port, 1, sim.NumOutputs, nameof(port));
            lock (sim)
                for (int i = 0; i < sim.OutputLevels.Length; i++)
                    if (port == 0 || port == i + 1) sim.OutputLevels[i] = level;
            sim.OnOutputsChanged(this, new IROutputChangedEventArgs(EnabledOutputs(sim)));
        }

        // --- Device name, modules, network, LED, display, clock (MK-IV, ObvaRoX, module adaptor) ---

        public void SetGlobalName(byte[] name) => Sim.Name = Encoding.ASCII.GetString(name).TrimEnd('\0');

        public List<IModuleBoard> GetModuleBoards() =>
            Sim.Modules.Select(m => m.ProductId == ProductDescriptor.ProductId.BT || m.ProductId == ProductDescriptor.ProductId.Bluetooth_X
                                    || m.ProductId == ProductDescriptor.ProductId.RR_MKV_BLUETOOTH
                ? new ModuleApi.Module.Bluetooth.TIDualBluetooth.TIDualBluetooth(m)
                : new TIRF4CE(m)).ToList<IModuleBoard>();

        /// <summary>13 bytes: IP assignment (0 static, 1 DHCP), IP address, subnet mask, gateway.</summary>
        public byte[] NetworkProps { get => Sim.GetNetworkProps(); set => Sim.SetNetworkProps(value); }

        public void SetIpAssignment(byte assignment) => Sim.SetIpAssignment(assignment);

        public string GetMACAddress() => IpUtils.MacAddrBytesToStr(Sim.MACAddress);

        public byte[] GetLedColor() => (byte[])Sim.LedColour.Clone();

        public void SetLedColor(byte r, byte g, byte b, bool pausePulse)
        {
            var sim = Sim;
            sim.LedColour = new[] { r, g, b };
            sim.LedPulsePaused = pausePulse;
            sim.LedSos = false;
        }

        public void SetLedSos() => Sim.LedSos = true;

        /// <summary>Shows text on the front panel (two lines of 16 characters; the rest is cut off).</summary>
        public void DisplayText(string text) => Sim.DisplayText = text.Length > 32 ? text.Substring(0, 32) : text;

        public void ClearDisplayText() => Sim.DisplayText = "";

        public int IrDisplayMode { get => Sim.IrDisplayMode; set => Sim.IrDisplayMode = InRange(value, 0, 2, nameof(IrDisplayMode)); }

        /// <summary>6 bytes: second, minute, hour, day, month, year (2 digits). The clock runs on from what is set.</summary>
        public byte[] Clock
        {
            get
            {
                var t = DateTime.Now + Sim.ClockOffset;
                return new[] { (byte)t.Second, (byte)t.Minute, (byte)t.Hour, (byte)t.Day, (byte)t.Month, (byte)(t.Year % 100) };
            }
            set
            {
                if (value == null || value.Length != 6) throw new ArgumentException("The clock is 6 bytes: second, minute, hour, day, month, year.");
                Sim.ClockOffset = new DateTime(2000 + value[5], value[4], value[3], value[2], value[1], value[0]) - DateTime.Now;
            }
        }

        // --- MK-III global configuration (IObvaRo4_III) ---

        public int ModFrequencyOffset { get => Sim.ModFrequencyOffset; set => Sim.ModFrequencyOffset = InRange(value, -100, 100, nameof(ModFrequencyOffset)); }

        public int LedIdleMode { get => Sim.LedIdleMode; set => Sim.LedIdleMode = InRange(value, 0, 3, nameof(LedIdleMode)); }

        public bool LedIdleModeDisabled { get => Sim.LedIdleModeDisabled; set => Sim.LedIdleModeDisabled = value; }

        /// <summary>DAC values of the power steps low, medium, high (0-4095).</summary>
        public int[] DacMapping
        {
            get => (int[])Sim.DacMapping.Clone();
            set => Sim.DacMapping = Dac(value, 3, nameof(DacMapping));
        }

        /// <summary>Lowest and highest DAC value an output may use (0-4095, low not above high).</summary>
        public int[] DacLimits
        {
            get => (int[])Sim.DacLimits.Clone();
            set => Sim.DacLimits = value != null && value.Length == 2 && value[0] > value[1]
                ? throw new ArgumentException("The low DAC limit is above the high one.")
                : Dac(value, 2, nameof(DacLimits));
        }

        private static int[] Dac(int[] values, int count, string name)
        {
            if (values == null || values.Length != count) throw new ArgumentException($"{name} takes {count} values.");
            foreach (int v in values) InRange(v, 0, 4095, name);
            return (int[])values.Clone();
        }
    }
}
