using System.ComponentModel;
using ObvaRo.DeviceManager.ObvaRoProperties.Attributes;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    /// <summary>
    /// Property grid view of an irNetBox on an XPort, with the XPort's setup as read from it (null if it could not be read).
    /// </summary>
    public class RR4XPortProperties : RR4Properties
    {
        /// <summary>
        /// Null when the XPort's setup could not be read; both properties then show "Unknown".
        /// </summary>
        protected NodeSetup NodeSetup;

        [DisplayName("XPort Firmware")]
        [Description("The firmware type of the XPort network module.")]
        [CustomSortedCategory("XPort Configuration", 3, 3)]
        [PropertyOrder(1)]
        public string XPortFirmware => this.NodeSetup?.XPortFirmware.ToString() ?? "Unknown";

        /// <summary>
        /// A string rather than a bool, so that an unread setup shows as "Unknown" and not as "No".
        /// </summary>
        [DisplayName("Configuration OK")]
        [Description("Whether the XPort is configured for irNetBox operation.")]
        [CustomSortedCategory("XPort Configuration", 3, 3)]
        [PropertyOrder(2)]
        public string ConfigOK => this.NodeSetup == null ? "Unknown" : this.NodeSetup.ConfigOK ? "Yes" : "No";

        public RR4XPortProperties(ObvaRo4XPortLocationInfo initRr4LocInfo, NodeSetup nodeSetup) : base(initRr4LocInfo)
        {
            this.NodeSetup = nodeSetup;
        }
    }
}
