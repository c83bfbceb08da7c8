using System.Collections.Generic;

namespace ObvaRo.DeviceManager.FirmwareInstall
{
    /// <summary>
    /// Firmware versions available for a device, as listed by the firmware web site.
    /// </summary>
    public class UpdateInfo
    {
        public List<VersionInfo> Versions { get; set; }

        /// <summary>
        /// One firmware version on offer and the file to download for it.
        /// </summary>
        public class VersionInfo
        {
            public string Version { get; set; }
            public string DownloadFile { get; set; }
        }
    }
}
