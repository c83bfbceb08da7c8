/*
 * Subclasses HwFwProperties without adding behaviour; its internal constructor passes the given
 * IObvaRo to the base.
 */
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.ObvaRo3;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    public class RR4HwFwProperties : HwFwProperties
    {
        internal RR4HwFwProperties(IObvaRo obvaro4) : base(obvaro4) { }
    }
}
