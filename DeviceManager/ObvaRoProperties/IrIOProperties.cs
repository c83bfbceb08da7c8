/*
 * Passes six tuning settings straight through to the wrapped IObvaRo3. Each getter reads and each
 * setter writes the device object directly, so no value is kept or range-checked here.
 */
using ObvaRo.ObvaRo3;

namespace ObvaRo.DeviceManager.ObvaRoProperties {
    public abstract class IrIOProperties {
        private readonly IObvaRo3 rr3;

        /// <summary>
        /// Stored as given; a null reference fails only when a property is first accessed.
        /// </summary>
        protected IrIOProperties(IObvaRo3 obvaro3) {
            this.rr3 = obvaro3;
        }

        internal int MaxLengths {
            get => rr3.MaxNumLengths;
            set => rr3.MaxNumLengths = value;
        }

        internal int SignalMemSize {
            get => rr3.SignalMemorySize;
            set => rr3.SignalMemorySize = value;
        }


        internal int PeriodsForModFreq {
            get => rr3.ModFreqPeriodsToMeasure;
            set => rr3.ModFreqPeriodsToMeasure = value;
        }

        internal int LengthDelta {
            get => rr3.LengthMeasurementDelta;
            set => rr3.LengthMeasurementDelta = value;
        }

        internal double EndOfSignalTimeout {
            get => rr3.EndOfSignalTimeout;
            set => rr3.EndOfSignalTimeout = value;
        }

        internal double MinPauseSize {
            get => rr3.MinPauseSize;
            set => rr3.MinPauseSize = value;
        }
    }
}
