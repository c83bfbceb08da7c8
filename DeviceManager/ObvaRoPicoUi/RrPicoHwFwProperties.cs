/*
 * Gives the hardware/firmware window the device's name: DeviceName reads the location name, and
 * setting it writes both the global name and the location name, then raises NameChanged.
 */
using System;
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.Usb.Rp2040;

namespace ObvaRo.DeviceManager.ObvaRoPicoUi
{
    public class RrPicoHwFwProperties : HwFwProperties
    {
        private readonly ObvaRoPico obvaroPico;

        internal event Action NameChanged;

        internal RrPicoHwFwProperties(ObvaRoPico rrPico) : base(rrPico) => this.obvaroPico = rrPico;

        internal string DeviceName
        {
            get => this.obvaroPico.LocationInformation.Name;
            set
            {
                this.obvaroPico.GlobalName = value;
                this.obvaroPico.LocationInformation.Name = value;
                this.OnNameChanged();
            }
        }

        private void OnNameChanged() => this.NameChanged?.Invoke();

        /// <summary>
        /// Both LED values are the constant 50, whatever the device's state.
        /// </summary>
        internal int LedColourValue => 50;

        internal int LedBrightnessValue => 50;
    }
}
