/*
 * Exposes the editable hardware settings of an irNetBox MK-IV as plain properties for
 * HwFwPropertyItems to list, reading from and writing to the device on each access. Setting the
 * device name sends it to the device, updates the location info and then raises NameChanged. The
 * static helpers convert between the device's 13-byte network block and NetworkProps, and
 * RR4XPortHwFwProperties uses them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Module;
using ObvaRo.ObvaRo4;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    /// <summary>
    /// Access to the hardware/firmware properties of an irNetBox MK-IV (XS): name, clock, network settings, modules.
    /// </summary>
    public class RR4XSHwFwProperties : RR4HwFwProperties
    {
        private readonly IObvaRo4_IV rr4;

        /// <summary>
        /// Raised after a new name has reached both the device and the location info.
        /// </summary>
        internal event Action NameChanged;

        internal RR4XSHwFwProperties(IObvaRo4_IV obvaro4) : base(obvaro4)
        {
            this.rr4 = obvaro4;
        }

        internal string DeviceName
        {
            get => rr4.LocationInformation.Name;
            set
            {
                // Sent as ASCII, so characters outside ASCII arrive as '?'. The device is written
                // before the local name, so a failing write leaves the location info unchanged.
                rr4.SetGlobalName(Encoding.ASCII.GetBytes(value));
                rr4.LocationInformation.Name = value;
                NameChanged?.Invoke();
            }
        }

        internal List<IModuleBoard> Modules => rr4.GetModuleBoards();

        /// <summary>6 bytes: second, minute, hour, day, month, year (2 digits).</summary>
        internal byte[] Clock
        {
            // Raw six-byte clock in the order given above, passed through unchanged.
            get => rr4.Clock;
            set => rr4.Clock = value;
        }

        internal DateTime InitialDeviceTime
        {
            get
            {
                // The clock is read once so that every field comes from the same snapshot.
                byte[] c = rr4.Clock;
                // The year byte is added to 2000, so a value of 24 gives the year 2024. A byte out
                // of range for a month, day or hour makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                return new DateTime(2000 + c[5], c[4], c[3], c[2], c[1], c[0]);
            }
        }

        internal NetworkProps NetworkProps
        {
            // The MAC address is fetched from the device separately from the network block.
            get => ToNetworkProps(rr4.NetworkProps, rr4.GetMACAddress());
            set => rr4.NetworkProps = ToBytes(value);
        }

        internal NetworkProps.IpEnum IpAssignment
        {
            set => rr4.SetIpAssignment((byte)value);
        }

        /// <summary>From the 13 network bytes of a device: assignment, IP address, subnet mask, gateway.</summary>
        internal static NetworkProps ToNetworkProps(byte[] networkBytes, string mac)
        {
            // The layout is byte 0 for the assignment, bytes 1-4 for the IP, bytes 5-8 for the
            // mask and bytes 9-12 for the gateway. A block shorter than 13 bytes fails, either on
            // the index or in an IPAddress constructor given fewer than 4 bytes.
            return new NetworkProps
            {
                IpAssignment = (NetworkProps.IpEnum)networkBytes[0],
                IpAddress = new IPAddress(networkBytes.Skip(1).Take(4).ToArray()),
                SubnetMask = new IPAddress(networkBytes.Skip(5).Take(4).ToArray()),
                GatewayAddress = new IPAddress(networkBytes.Skip(9).Take(4).ToArray()),
                MacAddress = mac
            };
        }

        internal static byte[] ToBytes(NetworkProps props)
        {
            // Inverse of ToNetworkProps. It yields 13 bytes only when all three addresses are
            // IPv4; an IPv6 address would add 16 bytes instead of 4.
            return new[] { (byte)props.IpAssignment }.Concat(props.IpAddress.GetAddressBytes()).Concat(props.SubnetMask.GetAddressBytes())
                .Concat(props.GatewayAddress.GetAddressBytes()).ToArray();
        }
    }
}
