using ObvaRo.ObvaRo3;

namespace ObvaRo.DeviceManager.RRX
{
    /// <summary>
    /// Class to access the IR IO properties on a ObvaRo-X.
    /// </summary>
    public class RRXIrIOProperties : ObvaRoProperties.IrIOProperties
    {
        /// <summary>
        /// Only this assembly can construct it; all behaviour comes from IrIOProperties.
        /// </summary>
        internal RRXIrIOProperties(IObvaRo3 obvaroX) : base(obvaroX)
        {

        }
    }
}
