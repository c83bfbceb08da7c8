/*
 * Wraps an ObvaRoX device to read and write its name, module boards, network settings and LED
 * values, and most getters query the device again on each access. Network settings travel as one
 * byte array: an assignment byte, then the IP address, subnet mask and gateway, four bytes each
 * for IPv4. Setting DeviceName writes to the device, updates the cached location name and then
 * raises NameChanged.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Module;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.Util;

namespace ObvaRo.DeviceManager.RRX
{
    /// <summary>
    /// Acccess to the properties on a ObvaRo-X device.
    /// </summary>
    public class RRXHwFwProperties : ObvaRoProperties.HwFwProperties
    {
        private readonly ObvaRoX obvaroX;
        /// <summary>
        /// A single instance that every NetworkProps read fills in place, so an object returned
        /// earlier changes on the next read.
        /// </summary>
        private NetworkProps networkProps;

        internal event Action NameChanged;

        internal RRXHwFwProperties(ObvaRoX rrx) : base(rrx)
        {
            this.obvaroX = rrx;
            this.networkProps = new NetworkProps();
        }

        internal string DeviceName
        {
            get
            {
                return obvaroX.LocationInformation.Name;
            }
            set
            {
                // The device is written first, so the cached name and NameChanged follow only
                // after SetGlobalName returns. ASCII encoding turns non-ASCII characters into '?'.
                obvaroX.SetGlobalName(Encoding.ASCII.GetBytes(value));
                obvaroX.LocationInformation.Name = value;
                OnNameChanged();
            }
        }

        internal List<IModuleBoard> Modules
        {
            get
            {
                return obvaroX.GetModuleBoards();
            }
        }

        private void OnNameChanged()
        {
            NameChanged?.Invoke();
        }

        internal NetworkProps NetworkProps
        {
            get
            {
                byte[] rv = obvaroX.NetworkProps;
                // Byte 0 is the assignment, 1–4 the IP, 5–8 the mask and 9–12 the gateway. An
                // array shorter than 13 bytes throws here.
                networkProps.IpAssignment = (NetworkProps.IpEnum)rv[0];
                networkProps.SubnetMask = new IPAddress(new byte[] { rv[5], rv[6], rv[7], rv[8] });
                networkProps.GatewayAddress = new IPAddress(new byte[] { rv[9], rv[10], rv[11], rv[12] });
                // For any other CommMethod, MacAddress and IpAddress keep whatever the cached
                // object already held.
                switch (obvaroX.CommMethod) {
                    case ObvaRoX.CommMethodEnum.USB:
                        networkProps.MacAddress = obvaroX.GetMACAddress();
                        networkProps.IpAddress = new IPAddress(new byte[] { rv[1], rv[2], rv[3], rv[4] });
                        break;
                    case ObvaRoX.CommMethodEnum.Ethernet:
                        var ipLocInfo = (ObvaRoXIpLocationInfo)obvaroX.LocationInformation;
                        networkProps.MacAddress = IpUtils.MacAddrBytesToStr(ipLocInfo.MACAddress);
                        networkProps.IpAddress = ipLocInfo.IPAddress;
                        break;
                }
                return networkProps;
            }
            set
            {
                byte assg = (byte)value.IpAssignment;
                byte[] ip = value.IpAddress.GetAddressBytes();
                byte[] mask = value.SubnetMask.GetAddressBytes();
                byte[] gateway = value.GatewayAddress.GetAddressBytes();
                // With IPv4 addresses this is 1 + 4 + 4 + 4 = 13 bytes, the layout the getter
                // reads.
                byte[] message = new byte[1 + ip.Length + mask.Length + gateway.Length];
                message[0] = assg;
                ip.CopyTo(message, 1);
                mask.CopyTo(message, ip.Length + 1);
                gateway.CopyTo(message, ip.Length + mask.Length + 1);
                obvaroX.NetworkProps = message;
                // The caller's object becomes the cache, so the next read overwrites its fields in
                // place.
                this.networkProps = value;
            }
        }

        internal NetworkProps.IpEnum IpAssignment
        {
            set 
            {
                // Sends only the assignment byte and leaves the cached networkProps unchanged.
                obvaroX.SetIpAssignment((byte)value);
            }
        }

        internal int LedColourValue
        {
            get
            {
                // Colour and brightness both come from a fresh GetLedColor reading on each access.
                return RRXLedColourUtil.CalculateColourValue(obvaroX.GetLedColor());
            }
        }

        internal int LedBrightnessValue
        {
            get
            {
                return RRXLedColourUtil.CalculateBrightnessValue(obvaroX.GetLedColor());
            }
        }
    }
}
