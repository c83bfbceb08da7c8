/*
 * Queries the device for its flash layout and for TI CC firmware details. GetFlashInfo(RrClient)
 * first sends FLASHLIB_GET_FLASH_INFO_C and switches to FLASHLIB_GET_FLASH_INFO_J when that
 * answers 99. It then repeats the request, reading chunks. A chunk starting with a zero byte is
 * decoded as a binary layout by GetFlashInfo(NResponse). Otherwise chunks are joined as UTF-8 text
 * until an empty chunk and parsed as JSON.
 */
using System;
using System.Diagnostics;
using System.Text;

using Newtonsoft.Json;

using ObvaRo.RRSystem.FlashLib;
using ObvaRo.FlashLib.Flash;
using ObvaRo.FlashLib.TI;

namespace ObvaRo.FlashLib
{
    public static class InfoReader
    {

        /// <summary>
        /// The request is sent twice and only the second reply is used; neither status is checked.
        /// </summary>
        public static TiCcFirmwareInfo GetTiCcFirmwareInfo(RrClient client)
        {
            NativeMessageType firstMessage = NativeMessageType.FLASHLIB_GET_TI_CC_FIRMWARE_INFO;
            client.Write(firstMessage, null);
            NResponse result = client.Write(firstMessage, null);
            return new TiCcFirmwareInfo(result.Data);
        }

        public static FlashInfo GetFlashInfo(RrClient client)
        {
            NativeMessageType nextMessage = NativeMessageType.FLASHLIB_GET_FLASH_INFO_C;

            StringBuilder sb = new StringBuilder();

            NResponse result;

            while (true)
            {   
                result = client.Write(nextMessage, null);
                // The switch happens at most once: after it, a 99 from the J message reaches the
                // status check and returns null.
                if (nextMessage == NativeMessageType.FLASHLIB_GET_FLASH_INFO_C)
                {
                    if (result.Status == 99)
                    {
                        nextMessage = NativeMessageType.FLASHLIB_GET_FLASH_INFO_J;
                        continue;
                    }
                }
                byte[] newData = result.Data;
                // Failures are traced at error level and return null rather than throwing.
                if (result.Status != 1)
                {
                    Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceError,
                        String.Format("Failure whilst reading: {0}", result.Status), FlashLibDefs.flashLibTraceCategory);
                    return null;
                }

                if (newData.Length == 0)
                    break;

                // The binary reply is decoded from this chunk alone, and any text gathered earlier
                // is discarded.
                if (newData[0] == 0)
                    return InfoReader.GetFlashInfo(result);
                
                sb.Append(Encoding.UTF8.GetString(newData));
            }

            return JsonConvert.DeserializeObject<FlashInfo>(sb.ToString());
        }

        /// <summary>
        /// Layout: flash size, flash id and image count (four bytes each). Then come 16 bytes per
        /// image for version, size, factory and start. For example, two images need 12 + 32 = 44
        /// bytes. An optional length-prefixed UTF-8 firmware version and an optional 28-byte data
        /// partition block may follow.
        /// </summary>
        public static FlashInfo GetFlashInfo(NResponse result)
        {
            int i = 0;
            byte[] data = result.Data;
            FlashInfo ret = new FlashInfo();
            ret.FlashSize = BitConverter.ToUInt32(data, i);
            i += 4;
            ret.FlashId = BitConverter.ToInt32(data, i);
            i += 4;
            ret.ImageCount = BitConverter.ToInt32(data, i);
            i += 4;
            // The count must fit the remaining bytes: with 60 bytes, at most (60 - 12) / 16 = 3
            // entries, so the loop cannot read past the end.
            if (ret.ImageCount < 0 || ret.ImageCount > (data.Length - i) / 16)
            {
                throw new Exception(String.Format("Invalid image count in flash info. (Count={0})", ret.ImageCount));
            }
            ret.Details = new FlashDetail[ret.ImageCount];

            for (int j = 0; j < ret.ImageCount; j++)
            {
                var det = new FlashDetail();
                det.Version = BitConverter.ToUInt32(data, i);
                i += 4;
                det.Size = BitConverter.ToUInt32(data, i);
                i += 4;
                det.Factory = BitConverter.ToInt32(data, i);
                i += 4;
                det.Start = BitConverter.ToUInt32(data, i);
                i += 4;
                ret.Details[j] = det;
            }

            //If firmware version is present
            if (data.Length > i)
            {
                UInt16 fwVerSize = BitConverter.ToUInt16(data, i);
                i += 2;
                if (fwVerSize > 0)
                {
                    ret.FirmwareVersion = Encoding.UTF8.GetString(data, i, fwVerSize);
                    i += fwVerSize;
                }
            }

            //If data partition information present
            if (data.Length > i)
            {
                FlashInfoData dataInfo = new FlashInfoData();
                dataInfo.NumDataPages = BitConverter.ToInt32(data, i);
                i += 4;
                dataInfo.NumDataSectors = BitConverter.ToInt32(data, i);
                i += 4;
                dataInfo.PageSize = BitConverter.ToInt32(data, i);
                i += 4;
                dataInfo.DataPartitionSize = BitConverter.ToInt32(data, i);
                i += 4;
                dataInfo.DataSectorSize = BitConverter.ToInt32(data, i);
                i += 4;
                dataInfo.BootPartitionSize = BitConverter.ToInt32(data, i);
                i += 4;
                dataInfo.MaxImageAddress = BitConverter.ToInt32(data, i);
                i += 4;
                ret.FlashInfoData = dataInfo;
            }
            return ret;
        }

    }
}
