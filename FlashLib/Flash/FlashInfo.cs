/*
 * Holds the flash description reported for a device and renders it as indented text. FlashInfo
 * gathers overall capacity, the numeric flash id, one FlashDetail per bootable image and optional
 * partition figures in FlashInfoData. ToString prints these in that order, with the image list
 * last.
 */
using System;
using System.Text;
using System.Linq;

namespace ObvaRo.FlashLib.Flash
{
    /// <summary>
    /// One image entry. ToString prints Start as eight hex digits and treats Factory as a flag,
    /// where only 1 means true.
    /// </summary>
    public class FlashDetail
    {
        public uint Version { get; set; }

        public uint Size { get; set; }

        public Int32 Factory { get; set; }

        public uint Start { get; set; }
    }

    /// <summary>
    ///     Provides information about a flash device
    /// </summary>
    public class FlashInfo
    {
        public uint FlashSize { get; set; }

        public Int32 FlashId { get; set; }

        public Int32 ImageCount { get; set; }

        public FlashDetail[] Details { get; set; }

        /// <summary>
        /// The firmware version running on the device.
        /// </summary>
        public string FirmwareVersion { get; set; }

        public FlashInfoData FlashInfoData { get; set; }

        /// <summary>
        /// The header is the firmware version when one is set, otherwise a generic title. Partition
        /// lines appear only when FlashInfoData is present. Details is enumerated unconditionally,
        /// so it must not be null when this is called.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(this.FirmwareVersion))
            {
                sb.Append($"Firmware Version: {this.FirmwareVersion}.\n");
            }
            else
            {
                sb.Append("Flash Info:\n");
            }
            sb.Append($"  Capacity: {this.FlashSize} bytes.\n");

            // GetName returns null for a value with no name, so an unlisted id falls back to the
            // UNKNOWN name while the raw number is still printed. For example, id 7 would print
            // Type: 'UNKNOWN' (7).
            string flashIdDesc = Enum.GetName(typeof (FlashLibDefs.FlashIds), this.FlashId) ??
                      Enum.GetName(typeof (FlashLibDefs.FlashIds), FlashLibDefs.FlashIds.UNKNOWN);
            sb.Append(string.Format("  Type: '{0}' ({1}).\n", flashIdDesc, this.FlashId));
            if (this.FlashInfoData != null) {
                sb.Append($"  PageSize: {this.FlashInfoData.PageSize}.\n");
                // The boot partition size is printed both in decimal and as eight hex digits.
                sb.Append($"  Boot Partition: {this.FlashInfoData.BootPartitionSize} (0x{this.FlashInfoData.BootPartitionSize:X8}) bytes.\n");
                sb.Append($"  Data Partition: {this.FlashInfoData.DataPartitionSize} bytes.\n");
                sb.Append($"    SectorSize: {this.FlashInfoData.DataSectorSize}.\n");
                sb.Append($"    NumDataPages: {this.FlashInfoData.NumDataPages}.\n");
                sb.Append($"    NumDataSectors: {this.FlashInfoData.NumDataSectors}.\n");

                sb.Append($"  MaxImageAddress: 0x{this.FlashInfoData.MaxImageAddress:X8}.\n");
            }
            sb.Append($"\n");
            
            sb.Append($"  Bootable Images: {ImageCount}.\n");
            // Pairs each detail with its zero-based index, so images are listed as 0, 1, and so
            // on. ImageCount is printed on its own and is not checked against Details.Length.
            Details.Select((o, i) => new { i, o }).ToList().ForEach(a =>
            {
                sb.Append($"    {a.i}:\n");
                sb.Append($"     Size: {a.o.Size}\n");
                sb.Append($"     Version: {a.o.Version}\n");
                // Any Factory value other than 1, including values such as 2, prints False.
                sb.Append($"     IsFactory: {((a.o.Factory == 1) ? "True" : "False")}\n");
                sb.Append($"     Start: 0x{a.o.Start:X8}\n");
            });
            return sb.ToString();
        }
    }

    public class FlashInfoData
    {
        public int NumDataPages { get; set; }

        public int NumDataSectors { get; set; }

        public int PageSize { get; set; }

        public int DataPartitionSize { get; set; }

        public int DataSectorSize { get; set; }

        public int BootPartitionSize { get; set; }

        public int MaxImageAddress { get; set; }
    }
}
