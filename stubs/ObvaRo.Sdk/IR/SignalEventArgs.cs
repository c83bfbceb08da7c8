// Stand-in for the device SDK's signal-learning event types (ObvaRo.IR).
using System;

namespace ObvaRo.IR
{
    public enum SignalEventAction { SignalCaptured, Error, Cancel, Timeout }

    /// <summary>The end of a learning session: the captured signal, or why there is none.</summary>
    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(SignalEventAction action, IRPacket modulatedSignal, Exception exception)
        {
            Action = action;
            ModulatedSignal = modulatedSignal;
            Exception = exception;
        }

        public SignalEventAction Action { get; }
        public IRPacket ModulatedSignal { get; }
        public Exception Exception { get; }
    }
}
