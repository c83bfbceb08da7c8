/*
 * Gives derived property classes read-only firmware, serial, version and product-name values of
 * the wrapped IObvaRo, read from the device on every access.
 */
using System;
using ObvaRo.ObvaRo3;

namespace ObvaRo.DeviceManager.ObvaRoProperties {
    public abstract class HwFwProperties {
        private readonly IObvaRo obvaro;

        protected HwFwProperties(IObvaRo obvaro) {
            this.obvaro = obvaro;
        }

        internal string FirmwareVersion => obvaro.FirmwareVersion;


        internal int SerialNumber => obvaro.DeviceInformation.SerialNumber;


        internal Version ProductVersion => obvaro.DeviceInformation.ProductDescriptor.Version;


        internal string DeviceType => obvaro.LocationInformation.ProductName;
    }
}
