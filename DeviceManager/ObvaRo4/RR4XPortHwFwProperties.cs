/*
 * Exposes the editable hardware settings of an MK-I/II/III irNetBox as plain properties for
 * HwFwPropertyItems to list. The MK-III settings go through GlobalConfig, which is null for other
 * types, so those properties may only be used after GlobalConfig has been checked, as GetRr4Info
 * does. Network settings come from the XPort's NodeSetup and are converted with
 * RR4XSHwFwProperties' byte helpers. The array settings are changed by reading the whole array,
 * replacing one element and writing it back.
 */
using ObvaRo.DeviceManager.Structs;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.Util;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    /// <summary>
    /// Access to the hardware/firmware properties of an irNetBox MK-I/II/III: the XPort's network settings (none on USB)
    /// and the MK-III global configuration.
    /// </summary>
    public class RR4XPortHwFwProperties : RR4HwFwProperties
    {
        /// <summary>
        /// Cast to and from the integer LedIdleMode, so member order sets the value: Off 0, On 1,
        /// Flash 2, Pulse 3.
        /// </summary>
        public enum LedEnum { Off, On, Flash, Pulse }

        private readonly IObvaRo4 rr4;
        /// <summary>
        /// Null when there is no XPort. The NetworkProps getter allows for that, but the
        /// NetworkProps setter and IpAssignment need a non-null one.
        /// </summary>
        private readonly NodeSetup nodeSetup;

        internal RR4XPortHwFwProperties(IObvaRo4 obvaro4, NodeSetup nodeSetup) : base(obvaro4)
        {
            this.rr4 = obvaro4;
            this.nodeSetup = nodeSetup;
        }

        /// <summary>The global configuration of a MK-III; null for other types.</summary>
        internal IObvaRo4_III GlobalConfig => LocationInfo.IsMKIII(rr4.LocationInformation.RRType) ? rr4 as IObvaRo4_III : null;

        /// <summary>
        /// Like every GlobalConfig-backed property, this throws NullReferenceException on a device
        /// that is not MK-III.
        /// </summary>
        internal int ModFrequencyOffset
        {
            get => GlobalConfig.ModFrequencyOffset;
            set => GlobalConfig.ModFrequencyOffset = value;
        }

        internal LedEnum Led
        {
            get => (LedEnum)GlobalConfig.LedIdleMode;
            set => GlobalConfig.LedIdleMode = (int)value;
        }

        internal bool LedModeDisabled
        {
            get => GlobalConfig.LedIdleModeDisabled;
            set => GlobalConfig.LedIdleModeDisabled = value;
        }

        /// <summary>
        /// DacMapping indexes 0, 1 and 2 are low, medium and high; setters go through
        /// DacMapping(int, int).
        /// </summary>
        internal int DacMappingLow { get => GlobalConfig.DacMapping[0]; set => DacMapping(0, value); }

        internal int DacMappingMedium { get => GlobalConfig.DacMapping[1]; set => DacMapping(1, value); }

        internal int DacMappingHigh { get => GlobalConfig.DacMapping[2]; set => DacMapping(2, value); }

        /// <summary>
        /// DacLimits index 0 is low and index 1 is high.
        /// </summary>
        internal int DacLimitsLow { get => GlobalConfig.DacLimits[0]; set => DacLimits(0, value); }

        internal int DacLimitsHigh { get => GlobalConfig.DacLimits[1]; set => DacLimits(1, value); }

        /// <summary>The XPort's network settings; IpAssignment Unknown when there is no XPort (USB).</summary>
        internal NetworkProps NetworkProps
        {
            // With nodeSetup null, the result carries only IpAssignment Unknown, which GetRr4Info
            // uses to skip the network rows. Otherwise the MAC comes from the location info, which
            // must then be an ObvaRo4XPortLocationInfo or the cast throws.
            get => nodeSetup == null
                ? new NetworkProps { IpAssignment = NetworkProps.IpEnum.Unknown }
                : RR4XSHwFwProperties.ToNetworkProps(nodeSetup.NetworkProps, IpUtils.MacAddrBytesToStr(((ObvaRo4XPortLocationInfo)rr4.LocationInformation).MACAddress));
            // Writes the 13-byte block produced by ToBytes back to the XPort.
            set => nodeSetup.NetworkProps = RR4XSHwFwProperties.ToBytes(value);
        }

        internal NetworkProps.IpEnum IpAssignment
        {
            set => nodeSetup.SetIpAssignment((byte)value);
        }

        /// <summary>
        /// The whole array is written back with the other entries as they were last read. For
        /// example, setting DacMappingMedium to 40 when the mapping reads {10,20,30} writes
        /// {10,40,30}.
        /// </summary>
        private void DacMapping(int index, int value)
        {
            int[] mapping = GlobalConfig.DacMapping;
            mapping[index] = value;
            GlobalConfig.DacMapping = mapping;
        }

        private void DacLimits(int index, int value)
        {
            int[] limits = GlobalConfig.DacLimits;
            limits[index] = value;
            GlobalConfig.DacLimits = limits;
        }
    }
}
