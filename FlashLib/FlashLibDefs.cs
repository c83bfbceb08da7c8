/*
 * Holds the tracing settings shared by the flash writers and readers, and the numeric identifiers
 * of known flash parts. The static switch decides which messages HexWriter, ImageWriter and
 * InfoReader emit at the verbose, info, warning and error levels. The category string is attached
 * to those messages.
 */
using System.Diagnostics;

namespace ObvaRo.FlashLib
{
    public class FlashLibDefs
    {
        /// <summary>
        /// The level is read from the configuration entry named FlashLibCommand, and being static
        /// it is shared by every caller.
        /// </summary>
        public static TraceSwitch flashLibSwitch = new TraceSwitch("FlashLibCommand", "Traces FlashLib commands.");
        public const string flashLibTraceCategory = "FLASHLIB-COMMAND";

        public FlashLibDefs()
        {
        }
        /// <summary>
        /// Entries are grouped by maker rather than sorted by value, so when adding one, check that
        /// its value is not already used.
        /// </summary>
        public enum FlashIds
        {

            UNKNOWN = 0x00,

            //FLASH CONTROLLERS

            ALTERA_EPCS1 = 0x01,

            AMIC_A25L016 = 0x07,
            AMIC_A25L40P = 0x17,
            AMIC_A25L40PT = 0x08,
            AMIC_A25L40PUM = 0x09,
            AMIC_A25L80P = 0x0A,

            ATMEL_AT25DF021 = 0x0B,
            ATMEL_AT25DF041A = 0x02,
            ATMEL_AT25F512 = 0x0C,
            ATMEL_AT25FS010 = 0x05,

            ESMT_F25L004A = 0x0D,

            MACRONIX_MX25L1005C = 0x18,

            MICRON_M25P40 = 0x19,

            NUMONYX_M25P10 = 0x0E,
            NUMONYX_M25P16 = 0x0F,
            NUMONYX_M45P10E = 0x10,

            SPANSION_S25FL204K = 0x11,

            SST_SST25VF010 = 0x12,
            SST_SST25VF016 = 0x13,
            SST_SST25VF040 = 0x14,

            ST_M25PE10 = 0x03,
            ST_M25PE20 = 0x04,

            WINBOND_W25X10 = 0x15,
            WINBOND_W25X20 = 0x16,
            WINBOND_W25X40 = 0x06,


            SST_25VF016b = 0x65,
            ADESTO_AT25SF041 = 0x66,
            SST_26F064b = 0x67,

            TI_TIVA = 0x6C
        }
    }
}
