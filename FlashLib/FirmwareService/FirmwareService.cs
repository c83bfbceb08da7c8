/*
 * Wraps an RrClient so that each firmware operation first checks that the device answers, then
 * either passes the client to a static reader or writer helper or sends a native command itself.
 * The factory builds the client from a LocationInfo and a ModuleTarget, and the ModuleTarget
 * decides whether commands go to the device or to one of its modules. VerifyConnection is the
 * shared gate: it sends an echo of a random number and accepts the device only when an expected
 * reply arrives within five tries. Disposing the service disposes the client it was given.
 */
using System.Diagnostics;
using System.IO;
using ObvaRo.FlashLib.Flash;
using ObvaRo.FlashLib.TI;
using System;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.FlashLib.FirmwareService {

    public class FirmwareService : IDisposable {

        /// <summary>
        /// Owned by this service, because Dispose passes straight through to it. A client handed in
        /// here should not be used after the service is disposed.
        /// </summary>
        private readonly RrClient client;

        public FirmwareService(RrClient client)
        {
            this.client = client;
        }

        public void Dispose()
        {
            client.Dispose();
        }

        public string TargetDescription => this.client.TargetDescription;

        public FlashInfo GetFlashInfo()
        {
            this.VerifyConnection();
            return InfoReader.GetFlashInfo(this.client);
        }

        public TiCcFirmwareInfo GetTiCcFirmwareInfo()
        {
            this.VerifyConnection();
            return InfoReader.GetTiCcFirmwareInfo(this.client);
        }

        
        public void ReadImage(int imageNumber, Stream stream, Action<int> readProgress = null)
        {
            this.VerifyConnection();
            ImageReader.ReadImage(imageNumber, this.client, stream, readProgress);
        }

        public void WriteImage(int imageNumber, Stream stream, Action<int> writeProgress = null)
        {
            this.VerifyConnection();
            ImageWriter.WriteImage(imageNumber, this.client, stream, writeProgress);
        }
        
        /// <summary>
        /// Sends the image number as the four bytes BitConverter gives in machine byte order.
        /// Returns true only when the reply status is 1, so an unaccepted erase comes back as false
        /// rather than as an exception, apart from errors the client itself throws.
        /// </summary>
        public bool Erase(int imageNumber)
        {
            this.VerifyConnection();
            var imageNumberBytes = BitConverter.GetBytes(imageNumber);
            var response = this.client.Write(NativeMessageType.ID_ERASE, imageNumberBytes);
            return response.Status == 1;
        }

        public void ReadConfig(Stream stream, bool formatted = true)
        {
            this.VerifyConnection();
            ImageReader.ReadConfig(this.client, stream, formatted);
        }


        public void WriteConfig(Stream stream, bool formatted = true)
        {
            this.VerifyConnection();
            ImageWriter.WriteConfig(this.client, stream, formatted);
        }

        public void WriteData(byte[] data, UInt32 offset)
        {
            this.VerifyConnection();
            ImageWriter.WriteData(this.client, data, offset);
        }

        public void WriteData(Stream stream, UInt32 offset)
        {
            this.VerifyConnection();
            ImageWriter.WriteData(this.client, stream, offset);
        }

        public void WriteWebData(Stream stream, Action<int> writeProgress = null)
        {
            this.VerifyConnection();
            ImageWriter.WriteWebData(this.client, stream, writeProgress);
        }

        public void WriteHex(StreamReader stream, byte module = 0xFF, Action<int> writeProgress = null)
        {
            this.VerifyConnection();
            HexWriter.WriteHex(this.client, stream, module, writeProgress);
        }
        
        public bool SoftReset(bool factory = false)
        {
            // Don't check connection if it is a module, as we don't expect the module to respond with an ack.
            if (!this.client.ModuleTarget.IsTarget)
            {
                this.VerifyConnection(); 
            }
            // Returns whatever the client reports. For a device target, the client returns true
            // once its reset branch has run.
            return this.client.SoftReset(factory);
        }

        /// <summary>
        /// Makes at most five echo round trips. Status 9 with a first int of echo+1 verifies the
        /// device and returns. Status 99 returns at once with a warning. Status 9 with a wrong
        /// value, or any other status, leads to another try. After five misses it throws.
        /// </summary>
        private void VerifyConnection()
        {
            Random rand = new Random();
            // Next(int.MaxValue-1) yields at most int.MaxValue-2, so the echo+1 compared below
            // cannot overflow.
            int echo = rand.Next(int.MaxValue-1);
            byte[] echoBytes = BitConverter.GetBytes(echo);
            int tryCount = 0;
            
            // The comparison uses the value before the increment, so the loop runs with tryCount 0
            // through 4, giving exactly five sends.
            while (tryCount++ < 5)
            {
                var response = this.client.Write(NativeMessageType.ID_ECHO, echoBytes);
                switch (response.Status)
                {
                    case 9:
                        // Reads the first four bytes of the reply data, so echo 1000 passes only
                        // if the device returns 1001. Data shorter than four bytes makes
                        // BitConverter throw instead of retrying.
                        if (BitConverter.ToInt32(response.Data, 0) == echo + 1)
                        {
                            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceVerbose, "Firmware echo verified.", FlashLibDefs.flashLibTraceCategory);
                            return;
                        }
                        break;
                    case 99:
                        Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceWarning,  "Firmware echo assumed (possibly old factory image).", FlashLibDefs.flashLibTraceCategory);
                        return;
                }
            }
            throw new Exception("Firmware echo failed.");
        }
    }

    public class FirmwareServiceFactory
    {
        public static FirmwareService CreateFirmwareService(LocationInfo locationInfo)
        {
            // The default ModuleTarget has IsTarget false and ModuleId null, so commands go to the
            // device itself.
            return CreateFirmwareService(locationInfo, new ModuleTarget());
        }

        public static FirmwareService CreateFirmwareService(LocationInfo locationInfo, ModuleTarget moduleTarget)
        {
            var sio = locationInfo.GetObvaRo();

            //if it's ObvaRo X, we need to "upgrade" the device object
            if (sio is ObvaRoXUsbDevice)
                sio = ObvaRoX.GetInstance(locationInfo);

            // The module target is given to the client, which routes every later Write and
            // SoftReset by it.
            return new FirmwareService(new RrClient(sio as IFlashLibDevice, moduleTarget));
        }
    }

    /// <summary>
    /// When IsTarget is set, RrClient sends to the module with ModuleId. A null ModuleId passes
    /// through Convert.ToInt32 as 0.
    /// </summary>
    public class ModuleTarget
    {
        public int? ModuleId { get; set; }

        public bool IsTarget { get; set; }
    }
}
