// Stands in for the device SDK's ObvaRo3 (USB IR transceiver) types; the devices are simulated (ObvaRo.Simulation).
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Control;
using ObvaRo.IR;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.ObvaRo4.USB;
using ObvaRo.Simulation;

namespace ObvaRo.ObvaRo3
{
    /// <summary>IR learning and output, and the signal capture parameters.</summary>
    public interface IObvaRo3 : IObvaRo
    {
        int MaxNumLengths { get; set; }

        int SignalMemorySize { get; set; }

        int ModFreqPeriodsToMeasure { get; set; }

        int LengthMeasurementDelta { get; set; }

        double EndOfSignalTimeout { get; set; }   // ms

        double MinPauseSize { get; set; }         // ms

        bool HiSpeedMode { get; set; }

        void Blink();

        /// <summary>Raised once per GetModulatedSignal: signal captured, cancelled or timed out.</summary>
        event EventHandler<SignalEventArgs> LearningSignalIn;

        /// <summary>Starts learning; 0 = no timeout: waits until a signal comes or learning is cancelled.</summary>
        void GetModulatedSignal(int timeout);

        void CancelSignalInput();

        void OutputModulatedSignal(IRPacket packet);
    }

    public class ObvaRo3LocationInfo : LocationInfo
    {
        internal ObvaRo3LocationInfo(SimDevice sim) : base(sim, ObvaRoType.ObvaRo3)
        {
        }

        internal override DeviceBase CreateDevice() => new ObvaRo3USBImpl(this);
    }
}

namespace ObvaRo.ObvaRo3.USB
{
    public class ObvaRo3USBImpl : DeviceBase, IObvaRo3
    {
        internal ObvaRo3USBImpl(LocationInfo location) : base(location)
        {
        }

        protected override bool OutputsSwitchable => false;

        /// <summary>The devices on the older USB interface: ObvaRo3s and USB irNetBox MK-IIIs.</summary>
        public static IEnumerable<LocationInfo> FindDevices() =>
            SimDevices.Present.Where(d => d.Kind == "RR3" || d.Kind == "MK3USB")
                .Select(d => d.Kind == "RR3" ? (LocationInfo)new ObvaRo3LocationInfo(d) : new ObvaRo4USBLocationInfo(d)).ToList();
    }
}
