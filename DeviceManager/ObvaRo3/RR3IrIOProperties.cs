using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.ObvaRo3;

namespace ObvaRo.DeviceManager.ObvaRo3
{
    /// <summary>
    /// Class to access the IR IO properties on a ObvaRo3, which adds high speed capture.
    /// </summary>
    public class RR3IrIOProperties : IrIOProperties
    {
        private readonly IObvaRo3 rr3;

        internal RR3IrIOProperties(IObvaRo3 obvaro3) : base(obvaro3)
        {
            this.rr3 = obvaro3;
        }

        /// <summary>
        /// Reads and writes go straight to the IObvaRo3 instance; this class keeps no copy of the
        /// flag.
        /// </summary>
        internal bool HiSpeedMode
        {
            get => rr3.HiSpeedMode;
            set => rr3.HiSpeedMode = value;
        }
    }
}
