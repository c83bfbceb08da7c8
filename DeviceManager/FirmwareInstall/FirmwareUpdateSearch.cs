using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using ObvaRo.Config;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Gui;
using ObvaRo.Util;

namespace ObvaRo.DeviceManager.FirmwareInstall{
    /// <summary>
    /// Firmware update search.
    /// </summary>
    public class FirmwareUpdateSearch{
        /// <summary>
        /// XML locations at which to look for data.
        /// </summary>
        private enum  XElements{
            PRODUCT_INFO_ID,
            VERSION_ID,
            TARGET_OR_FLASH_ID,
        }

        private static string ExtractValue(XElement xe){ return xe?.Value; }

        /// <summary>
        /// Check for a firmware update of a device.
        /// </summary>
        /// <param name="devProps">Device properties.</param>
        /// <param name="currentVersionString">The currently installed version.</param>
        /// <param name="flashId">The flash id to use, if the device supports it.</param>
        /// <returns>True if an update is appropriate, else false.</returns>
        public static bool CheckForUpdate(DeviceProperties devProps, string currentVersionString, int? flashId = null){
            // True when any listed version is newer than the installed one; entries whose version
            // does not parse are skipped.
            var deviceHasFwUpdate = false;

            var currentVersion = FirmwareVersionUtil.GetFirmwareVersion(currentVersionString);

            UpdateInfo firmwareList = null;
            try{
                firmwareList = DoSearch(devProps, flashId);
            }
            catch (Exception e){
                // Search failures are reported to the user and treated as no update available.
                CustomMessageBox.ShowDialog(e.Message, "Search for available firmware failed", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
            }

            if (firmwareList?.Versions == null) return false;

            foreach (var fwItem in firmwareList.Versions){
                var sv = FirmwareVersionUtil.GetFirmwareVersion(fwItem.Version);
                // If the installed version does not parse, every entry is skipped and the result
                // is false.
                if (currentVersion == null || sv == null )
                    continue;
                if (currentVersion.CompareTo(sv) < 0) deviceHasFwUpdate = true;
            }

            return deviceHasFwUpdate;
        }

        /// <summary>
        /// Search for firmware based on the characteristics of a device.
        /// </summary>
        /// <param name="devProps">Device properties.</param>
        /// <param name="flashId">The flash id to use, if the device supports it.</param>
        /// <returns>Update information object, if present.</returns>
        /// <exception cref="System.Net.WebException">If the firmware web site is offline.</exception>
        public static UpdateInfo DoSearch(DeviceProperties devProps, int? flashId){
            switch (devProps.ProductDescriptor.Pid){
                case ProductDescriptor.ProductId.ETHERNET_LC:
                    return ReadFirmwareXml(devProps.ProductDescriptor, new KeyValuePair<string, string>("FlashID", flashId.ToString()));
                // A secondary USB_TIRX is matched against the CopyFirmwareToTarget target instead
                // of its own micro type.
                case ProductDescriptor.ProductId.USB_TIRX when devProps.IsSecondary:
                    return ReadFirmwareXml(devProps.ProductDescriptor, new KeyValuePair<string, string>("Target", DeviceInfo.MicroTypeEnum.CopyFirmwareToTarget.ToString()));
                default:
                    return ReadFirmwareXml(devProps.ProductDescriptor, new KeyValuePair<string, string>("Target", devProps.MicroType.ToString()));
            }
        }

        /// <summary>
        /// Read the firmware XML document for a specific product.
        /// </summary>
        /// <param name="pd">The product descriptor.</param>
        /// <param name="xeKvp">Identifier element key value pair.</param>
        /// <returns>The firmware update information for the device.</returns>
        /// <exception cref="System.Net.WebException">If there is a problem downloading the XML file.</exception>
        private static UpdateInfo ReadFirmwareXml(ProductDescriptor pd, KeyValuePair<string, string> xeKvp){
            // Downloads the list on every call; network errors propagate to the caller.
            var xDoc = XDocument.Load(@"http://www.device-vendor.example/update-info/FirmwareVersions.xml");
            if (xDoc.Root == null) return new UpdateInfo();
            var xeList = new List<XElements>{XElements.PRODUCT_INFO_ID, XElements.TARGET_OR_FLASH_ID};
            // A descriptor version of 0.0 means no version criterion is applied.
            if (!pd.Version.Equals(new Version(0, 0)))
                xeList.Add(XElements.VERSION_ID);
            // SingleOrDefault throws if more than one product matches; CheckForUpdate catches and
            // reports this.
            var prod = xDoc.Root.Elements("Product")
                .SingleOrDefault(p => FindMatch(p, xeList, pd, xeKvp));
            if (prod == null) return new UpdateInfo();

            var versionsXml = prod.Element("Versions");
            if (versionsXml == null) return new UpdateInfo();

            return new UpdateInfo{
                Versions = versionsXml.Elements("VersionInfo").Select(v => new UpdateInfo.VersionInfo{
                    Version = ExtractValue(v.Element("Version")),
                    DownloadFile = ExtractValue(v.Element("Download"))
                }).ToList()
            };
        }

        /// <summary>
        /// Find a product info in the firmware XML document, which matches the identifiers.
        /// </summary>
        /// <param name="p">The product info container element.</param>
        /// <param name="xeList">The element identifiers to locate.</param>
        /// <param name="pd">The product descriptor to use.</param>
        /// <param name="xeKvp">The target or flash id identifier element key/value pair. Key is the XML element name, and the value is the value to test.</param>
        /// <returns>True if matches, else false.</returns>
        private static bool FindMatch(XContainer p, IEnumerable<XElements> xeList, ProductDescriptor pd, KeyValuePair<string, string> xeKvp){
            var productInfoXml = p.Element("ProductInfo");
 
            // Without a ProductInfo container there is nothing to match against.
            if (productInfoXml == null) return false;

            var versionsXml = productInfoXml.Element("Versions");

            // Without a Versions container there is no version to match against.
            if (versionsXml == null && xeList.Contains(XElements.VERSION_ID)) return false;

            var foundMatch = false;
            foreach (var xe in xeList)
                switch (xe){
                    case XElements.PRODUCT_INFO_ID:
                        // The product id is compared as its decimal string.
                        foundMatch = string.Equals(ExtractValue(productInfoXml.Element("ID")), ((int)pd.Pid).ToString());
                        if (!foundMatch) return false;
                        break;
                    case XElements.VERSION_ID:
                        // The device's major version must appear exactly once among the ID
                        // elements; duplicates throw.
                        foundMatch = versionsXml.Elements("ID").SingleOrDefault(x => ExtractValue(x).Equals(pd.Version.Major.ToString())) != null;
                        if (!foundMatch) return false;
                        break;
                    case XElements.TARGET_OR_FLASH_ID:
                        // The target or flash id element is read from the Product element, not
                        // from ProductInfo.
                        foundMatch = string.Equals(ExtractValue(p.Element(xeKvp.Key)), xeKvp.Value);
                        if (!foundMatch) return false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            // Reaching here means every requested criterion matched.
            return foundMatch;
        }
    }
}
