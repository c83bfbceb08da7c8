/*
 * Decodes a two-byte firmware info reply into version numbers and a firmware type, and formats
 * them as text. The constructor does all the decoding, and the properties keep the results.
 */
using System;
using System.Text;

namespace ObvaRo.FlashLib.TI {
    public class TiCcFirmwareInfo {

        public enum FirmwareTypes: byte {

            Unknown = 0,

            Standard = 1,

            FiveChannel = 2
        }

        /// <summary>
        /// Anything other than exactly two bytes throws. Byte 0 packs the version as three bits
        /// major, three bits minor and two bits revision. For example, 0x69 (0110 1001) gives major
        /// 3, minor 2 and revision 1, so FirmwareVersion is "3.2.1".
        /// </summary>
        public TiCcFirmwareInfo(byte[] infoBytes)
        {
            if (infoBytes.Length != 2) throw new Exception("Expecting two bytes of firmware information.");
            byte versionByte = infoBytes[0];
            this.MajorVersion = (versionByte >> 5) & 0x7;
            this.MinorVersion = (versionByte >> 2) & 0x7;
            this.Revision = versionByte & 0x3;
            this.FirmwareTypeByte = infoBytes[1];
            // Byte 1 becomes a named type only when the enum defines it. Other values become
            // Unknown but are kept in FirmwareTypeByte, which ToString prints in that case.
            if (Enum.IsDefined(typeof(FirmwareTypes), this.FirmwareTypeByte))
            {
                this.FirmwareType = (FirmwareTypes) this.FirmwareTypeByte;
            }
            else
            {
                this.FirmwareType = FirmwareTypes.Unknown;
            }

            this.FirmwareVersion = string.Format("{0}.{1}.{2}", this.MajorVersion, this.MinorVersion, this.Revision);

        }

        public int MajorVersion { get; set; } 

        public int MinorVersion { get; set; }

        public int Revision { get; set; }

        public FirmwareTypes FirmwareType { get; set; }

        public byte FirmwareTypeByte { get; set; }

        public string FirmwareVersion { get; set; }

        public override string ToString()  
        {
            // The header uses the form "x.y rev z" rather than the dotted FirmwareVersion string.
            StringBuilder sb = new StringBuilder(String.Format("TI firmware version: {0}.{1} rev {2}\n", this.MajorVersion, this.MinorVersion, this.Revision));
            string spacing = "               ";
            sb.Append(this.FirmwareType == FirmwareTypes.Unknown 
                ? String.Format("{0}Type: {1}. Byte value = {2}", spacing, this.FirmwareType, this.FirmwareTypeByte) 
                : String.Format("{0}Type: {1}", spacing, this.FirmwareType));

            return sb.ToString();
        }
    }
}
