/*
 * Describes a firmware image for XmlSerializer under the root element FirmwareInfo. It holds
 * version and name strings, the product ID with its supported versions, the target micro type, an
 * optional flash ID, notes and factory-compatible versions.
 */
using System;
using System.Xml.Serialization;

namespace ObvaRo.DeviceManager.Structs
{
    [XmlRoot("FirmwareInfo")]
    public struct FirmwareInfo
    {
        public string FwVersion;
        public string Copyright;
        public string Name;
        public string FwString;

        public struct ProductInfo
        {
            public int ID;

            /// <summary>
            /// Each version number is written as its own ID element inside the Versions array.
            /// </summary>
            [XmlArrayItem("ID")] 
            public int[] Versions;
        }
        public ProductInfo Product;

        public DeviceInfo.MicroTypeEnum Target;
        public int? FlashID;
        public byte Variance;
        public string Notes;
        public string Timestamp;

        /// <summary>
        /// Each compatible factory version is written as its own Version element.
        /// </summary>
        [XmlArrayItem("Version")]
        public string[] FactoryCompatibility;
    }
}
