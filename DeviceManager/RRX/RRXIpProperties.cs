/*
 * Shows in a property grid how an ObvaRo-X reached over IP is found. It reads and writes the
 * resolve method directly on the location info object passed to the constructor, which is also
 * handed to the base class.
 */
using System.ComponentModel;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;

namespace ObvaRo.DeviceManager.RRX
{
    public class RRXIpProperties : RRXProperties
    {
        protected ObvaRoXIpLocationInfo rrxIpLocInfo;

        public RRXIpProperties(ObvaRoXIpLocationInfo locInfo) : base(locInfo)
        {
            this.rrxIpLocInfo = locInfo;
        }

        [DisplayName("Find Method")]
        [Description("The method by which we find this ObvaRo-X.")]
        [Category("Lookup")]
        public ObvaRo4IpLocationInfo.RESOLVE Resolve
        {
            get
            {
                return rrxIpLocInfo.ResolveMethod;
            }
            set
            {
                rrxIpLocInfo.ResolveMethod = value;
            }
        }
    }
}
