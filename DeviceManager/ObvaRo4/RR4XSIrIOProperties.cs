using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.ObvaRo4;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    /// <summary>
    /// IR IO properties of an irNetBox MK-IV (XS), which adds what its display shows of IR activity.
    /// </summary>
    public class RR4XSIrIOProperties : IrIOProperties
    {
        /// <summary>
        /// Cast to and from the integer IrDisplayMode as Off=0, Outputs=1, Signal=2, so reordering
        /// changes the value sent.
        /// </summary>
        public enum IrDisplayMode { Off, Outputs, Signal }

        private readonly IObvaRo4_IV rr4;

        internal RR4XSIrIOProperties(IObvaRo4_IV obvaro4) : base(obvaro4)
        {
            this.rr4 = obvaro4;
        }

        internal IrDisplayMode DisplayMode
        {
            get => (IrDisplayMode)rr4.IrDisplayMode;
            set => rr4.IrDisplayMode = (int)value;
        }
    }
}
