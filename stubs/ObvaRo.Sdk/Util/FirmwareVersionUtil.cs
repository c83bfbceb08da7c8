// Stands in for the SDK's FirmwareVersionUtil: firmware version strings and the firmware file names used on the vendor site.
using System;
using System.Text.RegularExpressions;

namespace ObvaRo.Util
{
    /// <summary>
    /// Firmware version parsing and firmware file naming: "&lt;prefix&gt;.&lt;version&gt;.&lt;format&gt;", e.g. "RR_MKV.2.2.0.bin"
    /// (zipped as "RR_MKV.2.2.0.bin.zip", holding the image "RR_MKV.2.2.0.bin"); the prefix of a secondary
    /// (co-processor / target) image ends in "_TARGET".
    /// </summary>
    public static class FirmwareVersionUtil
    {
        private static readonly Regex VersionPattern = new Regex(@"\d+(\.\d+){1,3}");

        /// <summary>
        /// The first dotted version number in a firmware string, e.g. 2.1.0 from "2.1.0 (c) ObvaRo Ltd 2024".
        /// </summary>
        /// <returns>The version, or null if the string holds none.</returns>
        public static Version GetFirmwareVersion(string fwString)
        {
            var match = fwString == null ? Match.Empty : VersionPattern.Match(fwString);
            return match.Success && Version.TryParse(match.Value, out var version) ? version : null;
        }

        /// <summary>
        /// The file name (without ".zip") of a firmware version for a product.
        /// </summary>
        public static string GetFirmwareFileName(ProductDescriptor.ProductId pid, bool isSecondary, string fwVersion, string fileFormat)
        {
            return $"{GetFilePrefix(pid, isSecondary)}.{fwVersion}.{fileFormat}";
        }

        /// <summary>
        /// The start of every firmware file name for a product.
        /// </summary>
        public static string GetFilePrefix(ProductDescriptor.ProductId pid, bool isSecondary)
        {
            return isSecondary ? pid + "_TARGET" : pid.ToString();
        }
    }
}
