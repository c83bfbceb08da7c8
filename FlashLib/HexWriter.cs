/*
 * Converts Intel HEX text into binary records and streams them to a device module through
 * FLASHLIB_WRITE_DATA. Lines are parsed into records, and data records consisting wholly of 0xFF
 * are dropped. Neighbouring contiguous data records are then merged by two Compress passes.
 * Records are packed back to back into batches of at least 700 bytes, or fewer for the final
 * batch. Each record is sent as length, two address bytes, type and data, with no colon and no
 * checksum.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.FlashLib
{
    public static class HexWriter
    {
        /// <summary>
        /// Null counts as empty so accumulation can start from null; when one side is null the
        /// other array itself is returned, not a copy.
        /// </summary>
        static byte[] ConcatByte(byte[] x, byte[] y)
        {
            if (x == null) return y;
            if (y == null) return x;
            byte[] z = new byte[x.Length + y.Length];
            x.CopyTo(z, 0);
            y.CopyTo(z, x.Length);
            return z;
        }

        /// <summary>
        /// Returns a new array without the first element; inputs shorter than two bytes give an
        /// empty array.
        /// </summary>
        static byte[] PopByte(byte[] x)
        {
            if (x.Length < 2) return new byte[0];
            List<byte> bs = x.ToList();
            bs.RemoveAt(0);
            return bs.ToArray();
        }

        /// <summary>
        /// Returns a new array with the byte appended, leaving the input untouched.
        /// </summary>
        static byte[] PushByte(byte[] x, byte a)
        {
            if (x.Length < 1) return new byte[] { a };
            List<byte> bs = x.ToList();
            bs.Add(a);
            return bs.ToArray();
        }

        /// <summary>
        /// Address is stored high byte first, matching how Compress rebuilds it as (addr[0]
        /// &lt;&lt; 8) + addr[1].
        /// </summary>
        private struct IntelRecord
        {
            public byte len;      // 1 byte
            public byte[] addr;   // 2 bytes
            public byte recordType; // 1 byte
            public byte[] data;   // 0 or more bytes
        };

        /// <summary>
        /// Expects the line without its colon, each field as two hex digits. For example
        /// "10010000..." gives length 16, address 0x0100 and type 0. The checksum digits after the
        /// data are never read. A short line makes Substring throw, and non-hex text makes
        /// Convert.ToByte throw.
        /// </summary>
        static private IntelRecord ParseRecord(string line)
        {
            IntelRecord rec = new IntelRecord();
            int i = 0;

            rec.len = Convert.ToByte(line.Substring(i, 2), 16); i += 2;   // get data length
            rec.addr = new byte[2];
            rec.addr[0] = Convert.ToByte(line.Substring(i, 2), 16); i += 2; // get data address
            rec.addr[1] = Convert.ToByte(line.Substring(i, 2), 16); i += 2; // get data address
            rec.recordType = Convert.ToByte(line.Substring(i, 2), 16); i += 2;   // get record type
            rec.data = new byte[rec.len];
            for (int j = 0; j < rec.len; j++)                  // get data
            {
                rec.data[j] = Convert.ToByte(line.Substring(i, 2), 16); i += 2;
            }
            return rec;
        }



        static private void Print(string str)
        {
            // Emitted only when the switch is at Verbose.
            Trace.WriteIf(FlashLibDefs.flashLibSwitch.TraceVerbose, str, FlashLibDefs.flashLibTraceCategory);
        }

        static private void PrintLn(string str)
        {
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceVerbose, str, FlashLibDefs.flashLibTraceCategory);
        }

        /// <summary>
        /// Prints the record as space-separated hex pairs for verbose tracing.
        /// </summary>
        static private void PrintRecord(IntelRecord rec)
        {
            Print(rec.len.ToString("X2"));
            Print(" ");
            Print(rec.addr[0].ToString("X2"));
            Print(" ");
            Print(rec.addr[1].ToString("X2"));
            Print(" ");
            Print(rec.recordType.ToString("X2"));
            Print(" ");
            for (int j = 0; j < rec.len; j++)
            {
                Print(rec.data[j].ToString("X2"));
                Print(" ");
            }
            PrintLn(" ");
        }

        static private byte[] RecToArray(IntelRecord rec)
        {
            return ConcatByte(new byte[] { rec.len, rec.addr[0], rec.addr[1], rec.recordType }, rec.data);
        }

        /// <summary>
        /// Merges a data record with its immediate successor when the successor starts exactly
        /// where it ends. Each record joins at most one neighbour per pass because i skips the
        /// absorbed one. For example, 16 bytes at 0x0000 and 16 bytes at 0x0010 become 32 bytes at
        /// 0x0000.
        /// </summary>
        static private List<IntelRecord> Compress(List<IntelRecord> recs)
        {
            List<IntelRecord> compressed = new List<IntelRecord>();
            for (int i = 0; i < recs.Count; i++)
            {
                ushort addrStart = (ushort)((recs[i].addr[0] << 8) + recs[i].addr[1]);

                if (recs[i].recordType == 0 && i + 1 < recs.Count && recs[i + 1].recordType == 0)
                {
                    ushort addrNext = (ushort)((recs[i + 1].addr[0] << 8) + recs[i + 1].addr[1]);
                    // The sum is compared as int, so a record ending at 0x10000 never matches a
                    // successor at 0x0000. Both starts must lie in the same 0x8000 block, so
                    // 0x7FF0 and 0x8000 stay separate.
                    if ((addrNext == addrStart + recs[i].len) && ((addrStart / 0x8000) == (addrNext / 0x8000)))
                    {
                        IntelRecord rec = new IntelRecord();
                        rec.addr = recs[i].addr;
                        rec.data = ConcatByte(recs[i].data, recs[i + 1].data);
                        rec.len = (byte)(recs[i].len + recs[i + 1].len);
                        rec.recordType = 0;
                        compressed.Add(rec);
                        i++;
                    }
                    else
                    {
                        compressed.Add(recs[i]);
                    }
                }
                else
                {
                    compressed.Add(recs[i]);
                }
            }
            return compressed;
        }

        static public void WriteHex(RrClient client, StreamReader stream, byte module, Action<int> writeProgress)
        {
            List<IntelRecord> recs = new List<IntelRecord>();

            while (true)
            {
                string line = stream.ReadLine();
                if (line == null) break;
                // Blank lines are skipped; any other line is parsed from its second character
                // onward.
                if (line.Length == 0) continue;

                // Strip leading colon
                IntelRecord rec = ParseRecord(line.Substring(1, line.Length - 1));
                if (rec.recordType == 0)
                {
                    // A zero-length data record also satisfies All and is dropped.
                    if (rec.data.All(b => b == 0xFF))
                        continue;
                }

                recs.Add(rec);
            }

            // A second pass lets already merged pairs merge again, so up to four original records
            // can combine.
            recs = Compress(recs);
            recs = Compress(recs);

            byte[] outputData = null;

            int totalRecords = recs.Count;

            while (recs.Count > 0)
            {
                // Whole records are appended until the batch reaches 700 bytes, so a batch can
                // exceed 700 by up to one record.
                while ((outputData == null || outputData.Length < 700) && recs.Count > 0)
                {
                    outputData = ConcatByte(outputData, RecToArray(recs[0]));
                    recs.RemoveAt(0);
                }

                // Percentage of records sent, in integer arithmetic: 10 records with 4 left gives
                // 60. With no records the loop never runs, so there is no division by zero.
                if (writeProgress != null)
                    writeProgress(100 * (totalRecords - recs.Count) / totalRecords);

                // Here a status of 0 means success, unlike the image and config transfers, which
                // expect 1.
                int result = client.Write(NativeMessageType.FLASHLIB_WRITE_DATA, outputData).Status;
                if (result != 0)
                {
                    throw new Exception(String.Format("Write failed. (Status={0})", result));
                }
                outputData = null;
            }

            PrintLn("Writing successful.");
        }
    }
}
