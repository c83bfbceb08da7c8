/*
 * Pushes firmware images, data partition contents and configuration to the device through
 * RrClient.Write, splitting large payloads into chunks of at most 1024 bytes. Each stream method
 * reads the whole stream into a buffer sized from stream.Length. Offsets, sizes and image numbers
 * are sent as four-byte BitConverter values ahead of the data. Every transfer treats status 1 as
 * success, except formatted config, which expects 0.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.FlashLib
{
    public static class ImageWriter
    {

        public static void WriteData(RrClient client, byte[] data, uint offset)
        {
            // The four-byte offset is prefixed and everything goes in one message, with no
            // splitting.
            byte[] fullData = BitConverter.GetBytes(offset).Concat(data).ToArray();
            NResponse response = client.Write(NativeMessageType.FLASHLIB_WRITE_DATA_PARTITION, fullData);

            if (response.Status != 1)
            {
                throw new Exception(String.Format("Writing failed. (Status={0})", response.Status));
            }
        }

        /// <summary>
        /// A null-payload message opens the gradual transfer, and chunks follow while each reply is
        /// 1. A closing null message follows, whose reply is not checked. For example, 2500 bytes
        /// are sent as 1024, 1024 and 452. An empty stream sends one empty chunk before closing.
        /// </summary>
        public static void WriteWebData(RrClient client, Stream stream, Action<int> writeProgress)
        {
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);

            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Data size: 0x" + data.Length.ToString("X"),
                FlashLibDefs.flashLibTraceCategory);

            NResponse response = client.Write(NativeMessageType.FLASHLIB_WRITE_DATA_PARTITION_GRADUAL, null);
            int i = 0;
            //It seems we need to send 1024 chunks max.

            int bytesToSend = data.Length;
            int totalWrittenBytes = 0;
            // If the opening reply is not 1, no chunk is sent and the check after the loop throws.
            while (response.Status == 1)
            {
                byte[] newData = data.Skip((i++) * 1024).Take(1024).ToArray();
                bytesToSend -= newData.Length;
                response = client.Write(NativeMessageType.FLASHLIB_WRITE_DATA_PARTITION_GRADUAL, newData);
                // Reports the running byte total after each chunk.
                if (writeProgress != null)
                    writeProgress(totalWrittenBytes += newData.Length);

                if (bytesToSend <= 0)
                    break;
            }

            if (response.Status != 1)
                throw new Exception(String.Format("Writing failed. (Status={0})", response.Status));
            client.Write(NativeMessageType.FLASHLIB_WRITE_DATA_PARTITION_GRADUAL, null);
        }

        /// <summary>
        /// Each chunk carries its own offset, advanced by 1024 per chunk. Offset 0x1000 with 3000
        /// bytes sends 1024 at 0x1000, 1024 at 0x1400 and 952 at 0x1800. An empty stream sends one
        /// message holding only the offset.
        /// </summary>
        public static void WriteData(RrClient client, Stream stream, uint offset)
        {
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);

            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Data size: 0x" + data.Length.ToString("X"),
                FlashLibDefs.flashLibTraceCategory);

            //It seems we need to send 1024 chunks max.
            int i = 0;
            int bytesToSend = data.Length;
            while (true)
            {
                byte[] newData = data.Skip((i) * 1024).Take(1024).ToArray();
                bytesToSend -= newData.Length;

                newData = BitConverter.GetBytes(offset).Concat(newData).ToArray();
                NResponse response = client.Write(NativeMessageType.FLASHLIB_WRITE_DATA_PARTITION, newData);
                if (response.Status != 1)
                {
                    throw new Exception(String.Format("Writing failed. (Status={0})", response.Status));
                }

                if (bytesToSend <= 0)
                    break;
                i++;
                offset += 1024;
            }
        }

        /// <summary>
        /// An eight-byte header of image number and total length opens the transfer, and status 91
        /// is reported as lack of space. The do-while sends at least one chunk, even an empty one
        /// for an empty stream.
        /// </summary>
        public static void WriteImage(int imageNumber, RrClient client, Stream stream, Action<int> writeProgress)
        {

            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);

            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Firmware size: 0x" + data.Length.ToString("X"),
                FlashLibDefs.flashLibTraceCategory);

            byte[] newData = BitConverter.GetBytes(imageNumber);
            newData = newData.Concat(BitConverter.GetBytes(data.Length)).ToArray();

            NResponse response = client.Write(NativeMessageType.FLASHLIB_WRITE_IMAGE, newData);
            if (response.Status == 91)
            {
                throw new Exception(String.Format("Write failed - insufficient space for image. (Status={0})", response.Status));
            }

            if (response.Status != 1)
            {
                throw new Exception(String.Format("Write failed. (Status={0})", response.Status));
            }

            int i = 0;
            int bytesToSend = data.Length;
            int totalWrittenBytes = 0;
            do
            {
                newData = data.Skip((i++) * 1024).Take(1024).ToArray();

                response = client.Write(NativeMessageType.FLASHLIB_WRITE_IMAGE, newData);
                if (response.Status != 1)
                {
                    throw new Exception(String.Format("Writing failed: (Status={0})", response.Status));
                }

                if (writeProgress != null)
                    writeProgress(totalWrittenBytes += newData.Length);

                bytesToSend -= newData.Length;
            } while (bytesToSend > 0);
        }

        public static void WriteConfig(RrClient client, Stream stream, bool formatted = true)
        {
            if (formatted)
                WriteConfigFormatted(client, stream);
            else
                WriteConfigRaw(client, stream);
        }

        /// <summary>
        /// The raw config is exactly 8192 bytes: shorter input throws, and longer input is cut with
        /// a warning. The size is announced first, then eight chunks of 1024 follow.
        /// </summary>
        static void WriteConfigRaw(RrClient client, Stream stream)
        {
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            if (data.Length < 8192)
            {
                throw new Exception(string.Format("Insufficient data read from source ({0} bytes).", data.Length));
            }

            if (data.Length > 8192)
            {
                Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceWarning,
                    "Warning - Extra data at end of source ignored.", FlashLibDefs.flashLibTraceCategory);
            }

            byte[] sizeBytes = BitConverter.GetBytes(8192);
            NResponse result = client.Write(NativeMessageType.FLASHLIB_WRITE_CONFIG, sizeBytes);

            if (result.Status != 1)
            {
                throw new Exception(String.Format("Write failed. (Status={0})", result.Status));
            }

            int bytesRemaining = 8192;
            int dataIndex = 0;

            do
            {
                byte[] sendBytes = data.Skip(dataIndex * 1024).Take(1024).ToArray();
                // One dot per chunk at verbose level, written without the category.
                Trace.WriteIf(FlashLibDefs.flashLibSwitch.TraceVerbose, ".");

                result = client.Write(NativeMessageType.FLASHLIB_WRITE_CONFIG, sendBytes);
                if (result.Status != 1)
                {
                    throw new Exception(String.Format("Writing failed. (Status={0})", result.Status));
                }
                bytesRemaining -= 1024;
                dataIndex++;
            } while (bytesRemaining > 0);
        }

        /// <summary>
        /// Only MK-III units are accepted. The whole text of at most 1384 bytes goes in a single
        /// message, and here a status of 0 means success.
        /// </summary>
        static void WriteConfigFormatted(RrClient client, Stream stream)
        {
            // The cast throws if the client's ObvaRo object does not implement IObvaRo.
            if (!LocationInfo.IsMKIII(((IObvaRo)client.ObvaRo).LocationInformation.RRType))
                throw new Exception("Config information can only be written to MK-III irNetBoxes.");

            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);

            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, $"Data size: {data.Length}.",
                FlashLibDefs.flashLibTraceCategory);

            if (data.Length > 1384)
                throw new Exception("Unable to handle config information longer than 1384 bytes at the moment.");

            NResponse result = client.Write(NativeMessageType.FLASHLIB_WRITE_CONFIG_FORMATTED, data);

            if (result.Status == 0)
            {
                Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Writing successful.",
                    FlashLibDefs.flashLibTraceCategory);
            }
            else
            {
                throw new Exception(String.Format("Write failed. (Status={0})", result.Status));
            }
        }
    }
}
