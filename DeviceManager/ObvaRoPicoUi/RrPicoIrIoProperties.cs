/*
 * Passes the device to the IrIOProperties base and keeps its own private reference.
 */
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.Usb.Rp2040;

namespace ObvaRo.DeviceManager.ObvaRoPicoUi
{
    public  class RrPicoIrIoProperties : IrIOProperties
    {
        private readonly ObvaRoPico rrPico;
        internal RrPicoIrIoProperties(ObvaRoPico rrPico) : base(rrPico) => this.rrPico = rrPico;
    }
}
