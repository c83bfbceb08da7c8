/*
 * Subclasses IrIOProperties without adding behaviour; its internal constructor takes an IObvaRo3
 * and passes it to the base.
 */
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.ObvaRo3;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    public class RR4IrIOProperties : IrIOProperties
    {
        internal RR4IrIOProperties(IObvaRo3 obvaro4) : base(obvaro4) { }
    }
}
