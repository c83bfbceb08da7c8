/*
 * Shows one device location as a list row, with the name in the first column and the firmware
 * version in the second. The constructor resolves the device object. SetGui adds the sub-items and
 * fills both columns, and UpdateFwVersion rereads the version later. A non-empty version enables
 * the item. An empty version or a failed read shows placeholder text and grays the item out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo;
using ObvaRo.Control;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.X;

namespace ObvaRo.DeviceManager.FirmwareInstall
{
    public class RrTypeListViewItem : ListViewItem
    {
        public IObvaRo Obvaro { get; set; }

        public bool Enabled { get; set; }
        private readonly object getFwVersionLock = new object();

        public RrTypeListViewItem(LocationInfo locationInfo)
        {
            // USB X locations get their device through ObvaRoX.GetInstance; every other location
            // supplies its own.
            Obvaro = locationInfo is ObvaRoXUsbLocationInfo usbLocationInfo ? ObvaRoX.GetInstance(usbLocationInfo) : locationInfo.GetObvaRo();
        }


        protected string GetFwVersion()
        {
            lock (getFwVersionLock)
            {
                string version;
                try
                {
                    version = Obvaro.FirmwareVersion;
                    if (string.IsNullOrEmpty(version))
                    {
                        version = "ObvaRo Not Available";
                        ItemDisabled();
                    }
                    else
                    {
                        Enabled = true;
                        ForeColor = SystemColors.WindowText;
                    }
                }
                catch (Exception)
                {
                    version = "ObvaRo Not Available";
                    ItemDisabled();
                }

                return version;
            }
        }


        private void ItemDisabled()
        {
            Enabled = false;
            ForeColor = SystemColors.GrayText;
            // Makes the gray fore color apply to the sub-items too, including the version column.
            UseItemStyleForSubItems = true;
        }


        public void SetGui()
        {
            // A new item has only SubItems[0], its own text, so this must run before
            // UpdateFwVersion writes SubItems[1].
            SubItems.AddRange(new[]
            {
                "",
                ""
            });
            SubItems[0].Text = Obvaro.LocationInformation.Name;
            UpdateFwVersion();
        }


        public void UpdateFwVersion()
        {
            // GetFwVersion takes this same lock again, which works because Monitor locks are
            // reentrant on one thread.
            lock (getFwVersionLock)
            {
                SubItems[1].Text = GetFwVersion();
            }
        }
    }
}
