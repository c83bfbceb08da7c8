/*
 * Shows one device's location info as a list view row with name, product type, address and
 * description columns. The constructor stores the location info, pads the subitems and fills them
 * through SetGui. UpdateDisplay reruns SetGui on the same stored object, so changes to that object
 * appear in the row only after it is called.
 */
using System.Windows.Forms;
using System.ComponentModel;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.DeviceManager
{
    public class DeviceListViewItem : ListViewItem
    {
        protected LocationInfo locInfo;

        /// <summary>
        /// The base call reads initLocInfo.Name, so a null argument fails before any field is set.
        /// </summary>
        public DeviceListViewItem(LocationInfo initLocInfo) : base(initLocInfo.Name)
        {
            locInfo = initLocInfo;
            // The padding must come before SetGui, which writes subitems by index and would go out
            // of range without it.
            SubItems.AddRange(new string[4] { "", "", "", "" });
            SetGui();
        }

        /// <summary>
        /// The values are used directly as SubItems indexes in SetGui.
        /// </summary>
        protected enum Columns
        {
            //order MUST be same as columns displayed on GUI
            NAME = 0,
            TYPE,
            IP_ADDRESS,
            DESCRIPTION
        }

        protected void SetGui()
        {
            SubItems[(int)Columns.NAME].Text = this.LocationInfo.Name;
            SubItems[(int)Columns.TYPE].Text = this.LocationInfo.ProductName;
            // The IP-based location types are tested first, and the USB check runs only if none of
            // them matches; anything else shows Unknown.
            if (LocationInfo is ObvaRo4XPortLocationInfo)
            {
                SubItems[(int)Columns.IP_ADDRESS].Text = ((ObvaRo4XPortLocationInfo)LocationInfo).IPAddress.ToString();
            }
            else if (LocationInfo is ObvaRo4XSLocationInfo)
            {
                SubItems[(int)Columns.IP_ADDRESS].Text = ((ObvaRo4XSLocationInfo)LocationInfo).IPAddress.ToString();
            }
            else if (LocationInfo is ObvaRoXIpLocationInfo)
            {
                SubItems[(int)Columns.IP_ADDRESS].Text = ((ObvaRoXIpLocationInfo)LocationInfo).IPAddress.ToString();
            }
            else if (ObvaRo.LocationInfo.IsUSB(LocationInfo.RRType))
            {
                SubItems[(int)Columns.IP_ADDRESS].Text = "- USB Device -";
            }
            else
            {
                SubItems[(int)Columns.IP_ADDRESS].Text = "Unknown";
            }
            SubItems[(int)Columns.DESCRIPTION].Text = locInfo.Description;
        }

        public LocationInfo LocationInfo
        {
            get { return locInfo; }
        }

        public void UpdateDisplay()
        {
            SetGui();
        }
    }
}
