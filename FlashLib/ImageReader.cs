/*
 * Pulls a firmware image or the configuration data from the device by repeating one request
 * message and collecting the reply chunks until an empty chunk arrives. For images and raw config,
 * a first request opens the transfer and must answer 1. Each later request with no payload returns
 * the next chunk. Formatted config sends no opening request; it buffers every chunk and writes the
 * result as UTF-8 text.
 */
using System;
using System.IO;

using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.FlashLib
{
    public static class ImageReader
    {
        public static void ReadImage(int imageNumber, RrClient client, Stream stream, Action<int> readProgress)
        {

            // The image number goes as four bytes in the host's byte order.
            byte[] data = BitConverter.GetBytes(imageNumber);

            int totalBytesRead = 0;

            NResponse result = client.Write(NativeMessageType.FLASHLIB_READ_IMAGE, data);

            // 99 and 98 get their own messages; any other status except 1 falls to the general
            // failure below.
            if (result.Status == 99)
            {
                throw new Exception(String.Format("Invalid image number given - '{0}', (Status={1}).",
                    imageNumber, result.Status));
            }


            if (result.Status == 98)
            {
                throw new Exception(String.Format("No image with the number '{0}'. (Status={1}).",
                    imageNumber, result.Status));
            }

            if (result.Status != 1)
            {
                throw new Exception(String.Format("Can't read firmware image '{0}'. (Status={1}).",
                    imageNumber, result.Status));
            }

            while (true)
            {
                result = client.Write(NativeMessageType.FLASHLIB_READ_IMAGE, null);
                byte[] newData = result.Data;
                if (result.Status != 1)
                {
                    throw new Exception(String.Format("Failure whilst reading. (Status={0})", result.Status));
                }

                // Progress is the running byte count, not a percentage, and is reported before the
                // empty-chunk check, so the last call repeats the previous total.
                totalBytesRead += newData.Length;

                if (readProgress != null)
                    readProgress(totalBytesRead);

                if (newData.Length == 0)
                {
                    break;
                }

                stream.Write(newData, 0, newData.Length);
            }
        }

        /// <summary>
        /// Reached only through ReadConfig, as it has no access modifier.
        /// </summary>
        static  void ReadConfigRaw(RrClient client, Stream stream)
        {
            NResponse result = client.Write(NativeMessageType.FLASHLIB_READ_CONFIG, null);

            if (result.Status != 1)
            {
                throw new Exception(String.Format("Can't read data partition. (Status={0}).",
                    result.Status));
            }

            while (true)
            {
                result = client.Write(NativeMessageType.FLASHLIB_READ_CONFIG, null);
                byte[] newData = result.Data;
                if (result.Status != 1)
                {
                    throw new Exception(String.Format("Failure whilst reading. (Status={0})", result.Status));
                }

                if (newData.Length == 0)
                {
                    break;
                }

                stream.Write(newData, 0, newData.Length);
            }
        }

        static void ReadConfigFormatted(RrClient client, Stream stream)
        {
            MemoryStream buffer = new MemoryStream();

            while (true)
            {
                NResponse result = client.Write(NativeMessageType.FLASHLIB_READ_CONFIG_FORMATTED, null);
                byte[] newData = result.Data;
                if (result.Status != 1)
                {
                    throw new Exception(String.Format("Failure whilst reading. (Status={0})", result.Status));
                }

                if (newData.Length == 0)
                {
                    break;
                }
                
                buffer.Write(newData, 0, newData.Length);
            }
            
            // The writer is flushed but not disposed, leaving the caller's stream open; the bytes
            // are decoded as UTF-8 and written back through the writer's encoding.
            var writer = new StreamWriter(stream);
            writer.Write(System.Text.Encoding.UTF8.GetString(buffer.ToArray()));
            writer.Flush();
        }

        /// <summary>
        /// Formatted text is the default; pass false for the raw partition bytes.
        /// </summary>
        public static void ReadConfig(RrClient client, Stream stream, bool formatted = true)
        {
            if (formatted)
                ImageReader.ReadConfigFormatted(client, stream);
            else
                ReadConfigRaw(client, stream);
        }

    }
}
