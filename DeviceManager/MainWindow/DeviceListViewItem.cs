/*
 * Shows one device location as a row in a Windows Forms list view, filling name, product type,
 * address and description columns from LocationInfo; UpdateDisplay refills them from its current
 * value.
 */
using System.Windows.Forms;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;

namespace ObvaRo.DeviceManager.MainWindow {
   public class DeviceListViewItem : ListViewItem {
      public LocationInfo LocationInfo { get; set; }

      public DeviceListViewItem(LocationInfo initLocInfo) {
         LocationInfo = initLocInfo;
         SetGui();
      }

      protected void SetGui() {
         // A ListViewItem starts with one subitem, its own Text, so NAME (index 0) is the item's
         // text and the added entries provide indexes up to DESCRIPTION (3).
         SubItems.AddRange(new [] { "", "", "", "" });
         SubItems[(int)Columns.NAME].Text = LocationInfo.Name;
         SubItems[(int)Columns.TYPE].Text = LocationInfo.ProductName;

         // The first matching network location type supplies the IP address; a USB type shows a
         // placeholder, and anything else shows Unknown.
         if (LocationInfo is ObvaRo4XPortLocationInfo xportLocInfo)
            SubItems[(int)Columns.IP_ADDRESS].Text = xportLocInfo.IPAddress.ToString();
         else if (LocationInfo is ObvaRo4XSLocationInfo xsLocInfo)
            SubItems[(int)Columns.IP_ADDRESS].Text = xsLocInfo.IPAddress.ToString();
         else if (LocationInfo is ObvaRoXIpLocationInfo xIpLocInfo)
            SubItems[(int)Columns.IP_ADDRESS].Text = xIpLocInfo.IPAddress.ToString();
         else if (ObvaRo.LocationInfo.IsUSB(LocationInfo.RRType))
            SubItems[(int)Columns.IP_ADDRESS].Text = "- USB Device -";
         else {
            SubItems[(int)Columns.IP_ADDRESS].Text = "Unknown";
         }

         SubItems[(int)Columns.DESCRIPTION].Text = LocationInfo.Description;
      }


      public void UpdateDisplay() {
         SetGui();
      }

      /// <summary>
      /// Each value is used as a subitem index, so the order must match the list view's columns.
      /// </summary>
      protected enum Columns {
         NAME,
         TYPE,
         IP_ADDRESS,
         DESCRIPTION
      }
   }
}
