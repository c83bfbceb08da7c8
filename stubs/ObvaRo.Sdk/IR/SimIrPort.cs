// Stand-in for the IR transmitters and receivers of the devices: one in-process IR "ether" shared by all simulated devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaRo.IR;

namespace ObvaRo.Simulation
{
    /// <summary>The IR port of one simulated device. A signal output by any port is captured by every other port
    /// that is learning at the time; a learning session ends in one LearningSignalIn event (SignalCaptured, Cancel
    /// or Timeout), raised on a background thread with the owner device as sender.</summary>
    public class SimIrPort
    {
        private static readonly object Ether = new object();
        private static readonly List<SimIrPort> Learning = new List<SimIrPort>();

        private readonly object owner;
        private object session;   // the running learning session; null when not learning

        public SimIrPort(object owner) { this.owner = owner; }

        public event EventHandler<SignalEventArgs> LearningSignalIn;

        /// <summary>Starts learning; timeoutMs 0 (or less) waits until a signal arrives or input is cancelled. A new call replaces a running session.</summary>
        public void GetModulatedSignal(int timeoutMs)
        {
            var s = new object();
            lock (Ether)
            {
                session = s;
                if (!Learning.Contains(this)) Learning.Add(this);
            }
            if (timeoutMs > 0)
                Task.Delay(timeoutMs).ContinueWith(_ => End(s, SignalEventAction.Timeout, null,
                    new TimeoutException("No IR signal received within " + timeoutMs + " ms.")));
        }

        public void CancelSignalInput() => End(session, SignalEventAction.Cancel, null, null);

        /// <summary>Sends a signal into the ether (a DoubleSignal sends its next part); throws if it cannot be sent.</summary>
        public void Output(IRPacket packet)
        {
            if (packet == null) throw new ArgumentNullException(nameof(packet));
            ModulatedSignal sent = packet.NextTransmission();
            KeyValuePair<SimIrPort, object>[] receivers;
            lock (Ether) receivers = Learning.Where(p => p != this).Select(p => new KeyValuePair<SimIrPort, object>(p, p.session)).ToArray();
            foreach (var r in receivers) r.Key.End(r.Value, SignalEventAction.SignalCaptured, sent.Captured(), null);
        }

        private void End(object s, SignalEventAction action, IRPacket packet, Exception exception)
        {
            lock (Ether)
            {
                if (s == null || s != session) return;   // not learning, or that session has ended already
                session = null;
                Learning.Remove(this);
            }
            // the device answers a cancel after a round trip, as a real one does
            Task.Delay(action == SignalEventAction.Cancel ? 100 : 0)
                .ContinueWith(_ => LearningSignalIn?.Invoke(owner, new SignalEventArgs(action, packet, exception)));
        }
    }
}
