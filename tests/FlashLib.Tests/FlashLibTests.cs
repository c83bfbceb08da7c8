/*
 * Runs FlashLib's public calls against simulated devices described by an inline JSON list. The
 * static constructor loads that list once before any test runs. Each test gets a FirmwareService
 * from a device name and an optional module position. It then checks the result against the calls'
 * own return values, exception messages, or the raw bytes in SimDevices' flash memory. Several
 * tests write to the same device, so the simulated state persists between tests that share a name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ObvaRo.FlashLib;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.Simulation;
using Xunit;

namespace FlashLibTests
{
    // FlashLib's public calls against simulated devices (each test uses its own device or module where it writes).
    public class FlashLibTests
    {
        /// <summary>
        /// Single quotes keep the JSON readable inside a verbatim string; the static constructor
        /// turns them into double quotes, which works because no value contains an apostrophe. rrx
        /// has no IP, and adaptor carries three modules, of which position 2 has no
        /// tiCcFirmwareVersion.
        /// </summary>
        const string Devices = @"[
 {'kind':'XPort','rrType':'IrNetBoxMkIII','name':'mk3','serial':1,'ip':'127.0.0.21','firmwareVersion':'4.2.0 (c) ObvaRo Ltd'},
 {'kind':'XS','name':'xs','serial':2,'ip':'127.0.0.22','firmwareVersion':'2.1.0 (c) ObvaRo Ltd'},
 {'kind':'RRXUSB','name':'rrx','serial':3,'firmwareVersion':'2.0.0 (c) ObvaRo Ltd'},
 {'kind':'ModAdaptor','name':'adaptor','serial':4,'firmwareVersion':'1.5.0 (c) ObvaRo Ltd','modules':[
   {'positionId':1,'moduleType':'TI_TIVA','serial':11,'tiCcFirmwareVersion':'2.4.1 (c) ObvaRo Ltd'},
   {'positionId':2,'moduleType':'STM32','serial':12},
   {'positionId':3,'moduleType':'TI_TIVA','serial':13,'tiCcFirmwareVersion':'1.0.0 (c) ObvaRo Ltd'}]}
]";

        /// <summary>
        /// Writes the converted list to a fixed temp path, points OBVARO_DEVICES at it and loads
        /// the same file into SimDevices, so both see one set of devices.
        /// </summary>
        static FlashLibTests()
        {
            string file = Path.Combine(Path.GetTempPath(), "flashlib-tests-devices.json");
            File.WriteAllText(file, Devices.Replace('\'', '"'));
            Environment.SetEnvironmentVariable("OBVARO_DEVICES", file);
            SimDevices.Load(file);
        }

        /// <summary>
        /// With no module, IsTarget is false and ModuleId null, so the device itself is addressed;
        /// otherwise the module at that position is targeted. FindDeviceByName returns null for
        /// unknown names, as the first test shows.
        /// </summary>
        static FirmwareService Service(string name, int? module = null) =>
            FirmwareServiceFactory.CreateFirmwareService(new DeviceService().FindDeviceByName(name),
                new ModuleTarget { IsTarget = module != null, ModuleId = module });

        /// <summary>
        /// An ASCII header "OBVARO-FW &lt;version&gt;\n" followed by size pattern bytes (i*31
        /// truncated, e.g. i=9 gives 279, stored as 23). For "3.0.0" the header is 16 bytes, so
        /// Image("3.0.0", 5000) is 5016 bytes long.
        /// </summary>
        static byte[] Image(string version, int size) =>
            Encoding.ASCII.GetBytes($"OBVARO-FW {version}\n").Concat(Enumerable.Range(0, size).Select(i => (byte)(i * 31))).ToArray();

        /// <summary>
        /// Exceptions from ReadImage propagate, so tests can assert on their messages.
        /// </summary>
        static byte[] ReadImage(FirmwareService fs, int number)
        {
            var stream = new MemoryStream();
            fs.ReadImage(number, stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads absolute offsets in the simulated flash, bypassing FlashLib; Single throws unless
        /// exactly one device has that name.
        /// </summary>
        static byte[] Memory(string name, int start, int length) =>
            SimDevices.All.Single(d => d.Name == name).Flash.Memory.Skip(start).Take(length).ToArray();

        [Fact]
        public void DeviceService_FindsAll_AtIp_ByName_ByDeviceName()
        {
            var service = new DeviceService();
            // Names are sorted because the order FindDevices returns is not what is under test.
            Assert.Equal(new[] { "adaptor", "mk3", "rrx", "xs" }, service.FindDevices().Select(d => d.Name).OrderBy(n => n));
            Assert.Equal("xs", service.FindDeviceAtIp(IPAddress.Parse("127.0.0.22")).Name);
            Assert.Equal("adaptor", service.FindDeviceByName("adaptor").Name);
            Assert.Equal("rrx", service.FindDeviceByDeviceName("ObvaRoX-3").Name);
            Assert.Null(service.FindDeviceByName("none"));
        }

        [Fact]
        public void GetFlashInfo_ReportsImages_FirmwareVersion_DataPartition()
        {
            using (var fs = Service("xs"))
            {
                var info = fs.GetFlashInfo();
                Assert.Equal("2.1.0 (c) ObvaRo Ltd", info.FirmwareVersion);
                Assert.Equal(2, info.ImageCount);
                // Image 0 is the factory image and image 1 is not.
                Assert.Equal(new[] { 1, 0 }, info.Details.Select(d => d.Factory));
                // The version packs 2.1.0 one byte per part: 0x02, 0x01, 0x00.
                Assert.Equal(0x020100u, info.Details[0].Version);
                // The second image starts at or after the end of the first, so the two never
                // overlap.
                Assert.True(info.Details[1].Start >= info.Details[0].Start + info.Details[0].Size);
                Assert.Equal(info.FlashInfoData.DataPartitionSize, info.FlashInfoData.NumDataSectors * info.FlashInfoData.DataSectorSize);
            }
        }

        [Fact]
        public void WriteImage_ReadImage_RoundTrip()
        {
            var image = Image("3.0.0", 5000);
            using (var fs = Service("rrx"))
            {
                fs.WriteImage(1, new MemoryStream(image));
                Assert.Equal(image, ReadImage(fs, 1));
                // The reported size counts the whole written image including its header, here
                // 5016.
                Assert.Equal((uint)image.Length, fs.GetFlashInfo().Details[1].Size);
            }
        }

        [Fact]
        public void WriteImage_Failures_InsufficientSpace_InvalidImageNumber()
        {
            using (var fs = Service("rrx"))
            {
                // Half the boot partition is the largest image one slot accepts; one byte more is
                // refused.
                var slot = fs.GetFlashInfo().FlashInfoData.BootPartitionSize / 2;
                Assert.Contains("insufficient space", Assert.Throws<Exception>(() => fs.WriteImage(1, new MemoryStream(new byte[slot + 1]))).Message);
                // Image number 5 is out of range and the device reports status 99.
                Assert.Equal("Write failed. (Status=99)", Assert.Throws<Exception>(() => fs.WriteImage(5, new MemoryStream(new byte[10]))).Message);
            }
        }

        [Fact]
        public void Erase_RemovesImage_ThenNoSuchImage_InvalidImageNumber()
        {
            using (var fs = Service("adaptor"))
            {
                // The first erase succeeds and drops the count from 2 to 1; erasing again, or
                // erasing a number that is out of range, returns false rather than throwing.
                Assert.True(fs.Erase(1));
                Assert.Equal(1, fs.GetFlashInfo().ImageCount);
                Assert.False(fs.Erase(1));
                Assert.False(fs.Erase(7));
                // An erased valid number and an invalid number give different messages.
                Assert.StartsWith("No image with the number '1'", Assert.Throws<Exception>(() => ReadImage(fs, 1)).Message);
                Assert.StartsWith("Invalid image number given - '7'", Assert.Throws<Exception>(() => ReadImage(fs, 7)).Message);
            }
        }

        [Fact]
        public void SoftReset_BootsWrittenImage_FactoryResetBootsFactoryImage()
        {
            using (var fs = Service("mk3"))
            {
                fs.WriteImage(1, new MemoryStream(Image("9.8.7", 100)));
                Assert.True(fs.SoftReset());
                // After a soft reset the device runs the written image and reports the version
                // from its header, with the suffix the simulation adds.
                Assert.Equal("9.8.7 (c) ObvaRo Ltd", fs.GetFlashInfo().FirmwareVersion);
                Assert.True(fs.SoftReset(true));
                Assert.Equal("4.2.0 (c) ObvaRo Ltd", fs.GetFlashInfo().FirmwareVersion);
                Assert.True(new DeviceService().FindDeviceByName("mk3").IsFactoryMode);
                // Puts the device back into non-factory boot; its result is not checked.
                fs.SoftReset(false);
            }
        }

        [Fact]
        public void Config_Raw_And_Formatted_RoundTrip_FormattedOnlyForMk3()
        {
            // 8192 + 100 bytes, so the raw round trip shows that only the first 8192 are kept.
            var raw = Enumerable.Range(0, 8192 + 100).Select(i => (byte)(i * 7)).ToArray();
            using (var fs = Service("mk3"))
            {
                fs.WriteConfig(new MemoryStream(raw), false);
                var back = new MemoryStream();
                fs.ReadConfig(back, false);
                Assert.Equal(raw.Take(8192), back.ToArray());   // the extra data is ignored

                const string text = "name=Rack 3\nled=2\n";
                // The default (formatted) mode round-trips text unchanged.
                fs.WriteConfig(new MemoryStream(Encoding.UTF8.GetBytes(text)));
                back = new MemoryStream();
                fs.ReadConfig(back);
                Assert.Equal(text, Encoding.UTF8.GetString(back.ToArray()));
            }
            using (var fs = Service("rrx"))
                Assert.Contains("only be written to MK-III", Assert.Throws<Exception>(() => fs.WriteConfig(new MemoryStream(new byte[4]))).Message);
        }

        [Fact]
        public void WriteData_LandsInDataPartition()
        {
            var data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            using (var fs = Service("xs"))
            {
                // WriteData offsets are relative to the data partition, which in simulated memory
                // starts right after the boot partition; 0x10000 lands at start + 65536.
                int start = fs.GetFlashInfo().FlashInfoData.BootPartitionSize;
                fs.WriteData(new byte[] { 1, 2, 3 }, 0x10000);
                fs.WriteData(new MemoryStream(data), 0x20000);
                Assert.Equal(new byte[] { 1, 2, 3 }, Memory("xs", start + 0x10000, 3));
                Assert.Equal(data, Memory("xs", start + 0x20000, data.Length));
                uint end = (uint)fs.GetFlashInfo().FlashInfoData.DataPartitionSize;   // past the partition the device refuses
                // The device refuses an offset equal to the partition size, a 2500-byte write
                // starting 1024 bytes before the end, and web data one byte larger than the
                // partition.
                Assert.Equal("Writing failed. (Status=91)", Assert.Throws<Exception>(() => fs.WriteData(new byte[] { 1 }, end)).Message);
                Assert.Equal("Writing failed. (Status=91)", Assert.Throws<Exception>(() => fs.WriteData(new MemoryStream(data), end - 1024)).Message);
                Assert.Equal("Writing failed. (Status=91)", Assert.Throws<Exception>(() => fs.WriteWebData(new MemoryStream(new byte[end + 1]))).Message);
            }
        }

        [Fact]
        public void WriteWebData_FillsDataPartitionGradually()
        {
            // 3000 bytes of i/3, each value repeated three times and wrapping past 255 (333
            // becomes 77).
            var web = Enumerable.Range(0, 3000).Select(i => (byte)(i / 3)).ToArray();
            int progress = 0;
            using (var fs = Service("xs"))
            {
                fs.WriteWebData(new MemoryStream(web), n => progress = n);
                Assert.Equal(web, Memory("xs", fs.GetFlashInfo().FlashInfoData.BootPartitionSize, web.Length));
            }
            // The last progress value reported equals the total byte count.
            Assert.Equal(web.Length, progress);
        }

        [Fact]
        public void TiCcFirmwareInfo_OfModule_AndWrongLengthWithoutTiCc()
        {
            using (var fs = Service("adaptor", 1))
            {
                var info = fs.GetTiCcFirmwareInfo();
                // The module reports only the version number, without the suffix held in the
                // simulated device list.
                Assert.Equal("2.4.1", info.FirmwareVersion);
                Assert.Equal(ObvaRo.FlashLib.TI.TiCcFirmwareInfo.FirmwareTypes.Standard, info.FirmwareType);
            }
            using (var fs = Service("adaptor", 2))
                Assert.Equal("Expecting two bytes of firmware information.", Assert.Throws<Exception>(() => fs.GetTiCcFirmwareInfo()).Message);
            using (var fs = Service("adaptor", 9))
                Assert.StartsWith("Error from module", Assert.Throws<Exception>(() => fs.GetFlashInfo()).Message);
        }

        [Fact]
        public void WriteHex_RecordsLandInModuleFlash_ModuleBootsThem()
        {
            // The 16-byte header as 32 hex digits, matching the record length 0x10.
            string header = string.Concat(Encoding.ASCII.GetBytes("OBVARO-FW 3.1.2\n").Select(b => b.ToString("X2")));
            // data at 0, extended linear address 0x0001, data at 0x10020; no end-of-file record
            string hex = $":10000000{header}00\n:020000040001F9\n:04002000DEADBEEFC4\n";
            using (var fs = Service("adaptor", 3))
            {
                fs.WriteHex(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(hex))));
                var module = SimDevices.All.Single(d => d.Name == "adaptor").Modules.Single(m => m.PositionId == 3);
                Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, module.Flash.TiCcMemory.Skip(0x10020).Take(4));
                // Rebooting the module runs the hex-loaded image, whose header gives version
                // 3.1.2.
                Assert.True(fs.SoftReset());
                Assert.Equal("3.1.2", fs.GetTiCcFirmwareInfo().FirmwareVersion);
                // The upper address bits become 0x0100, so the one data byte targets 0x01000000,
                // beyond module flash, and the write is refused with status 91.
                var beyond = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(":020000040100F9\n:0100000011EE\n")));
                Assert.Equal("Write failed. (Status=91)", Assert.Throws<Exception>(() => fs.WriteHex(beyond)).Message);
            }
        }

        // A device that answers every message with the status it is given and no data.
        class SilentDevice : ObvaRo.RRSystem.FlashLib.IFlashLibDevice
        {
            /// <summary>
            /// Returns message type 0 with empty data for any command, so the service's echo check
            /// fails before anything is written.
            /// </summary>
            public ObvaRo.ObvaRo4.ObvaRo4ProtocolHandler.ReturnMsg SendNativeCommand(ObvaRo.RRSystem.FlashLib.NativeMessageType cmd, byte[] data, bool waitForReply) =>
                new ObvaRo.ObvaRo4.ObvaRo4ProtocolHandler.ReturnMsg { nativeMsgType = 0, data = new byte[0] };
        }

        [Fact]
        public void WithoutAnEchoFromTheDevice_CallsFail()
        {
            // Built directly around RrClient rather than through the factory, so no simulated
            // device is involved.
            using (var fs = new FirmwareService(new RrClient(new SilentDevice(), new ModuleTarget())))
                Assert.Equal("Firmware echo failed.", Assert.Throws<Exception>(() => fs.WriteImage(1, new MemoryStream(new byte[10]))).Message);
        }

        [Fact]
        public void GetFlashInfo_InvalidImageCount()
        {
            // Raw response bytes: 0x40000, 0 and 3 as four-byte ints (BitConverter uses the
            // machine's byte order), then 16 zero bytes. InfoReader parses them without any device
            // and rejects them with an invalid image count.
            var data = BitConverter.GetBytes(0x40000).Concat(BitConverter.GetBytes(0)).Concat(BitConverter.GetBytes(3)).Concat(new byte[16]).ToArray();
            Assert.StartsWith("Invalid image count", Assert.Throws<Exception>(() => InfoReader.GetFlashInfo(new NResponse { Status = 1, Data = data })).Message);
        }
    }
}
