// Stands in for a device's flash memory and the FlashLib native message handling of its firmware (simulated device).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ObvaRo.Module;
using ObvaRo.ObvaRo4;
using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.Simulation
{
    // Layout: boot partition (image slots) | data partition | 8 KB config. Statuses: 1 ok (0 for formatted config and hex
    // writes, 9 for echo), 91 no space, 98 no such image, 99 invalid request / not supported.
    public class SimFlash
    {
        const int ConfigSize = 8192, Chunk = 1024, PageSize = 256, SectorSize = 4096;
        const int SlotCount = 2;   // slot 0: factory image, slot 1: application

        class Transfer { public int Start, Length, Pos, Slot = -1; public bool EndsOnEmpty; }

        readonly SimDevice device;
        readonly byte[] mem;
        readonly byte[] cc;     // flash of the module's TI CC co-processor (null: none)
        readonly int flashId, slotSize, boot, dataSize, configStart;
        readonly int[] sizes;   // image size per slot, -1 = no image
        readonly Dictionary<NativeMessageType, Transfer> transfers = new Dictionary<NativeMessageType, Transfer>();
        readonly byte tiFirmwareType = 1;   // the simulated TI CC co-processors run the standard firmware type
        bool tiInfoRequested;
        int hexBase;

        public SimFlash(SimDevice device)
        {
            this.device = device;
            int size;
            switch (device.Kind)
            {
                case "XS": size = 0x800000; flashId = 0x67; break;                                    // SST 26F064b
                case "RRXUSB": case "RRXIP": case "ModAdaptor": size = 0x80000; flashId = 0x66; break; // Adesto AT25SF041
                case "Module": size = 0x40000; flashId = device.ModuleType == ModuleType.TI_TIVA ? 0x6C : 0; break;
                default: size = 0x200000; flashId = 0x65; break;                                      // SST 25VF016b
            }
            mem = Enumerable.Repeat((byte)0xFF, size).ToArray();
            boot = size / 2;
            slotSize = boot / SlotCount;
            dataSize = size - boot - ConfigSize;
            configStart = size - ConfigSize;
            sizes = new int[SlotCount];
            for (int i = 0; i < SlotCount; i++) sizes[i] = Seed(mem, i * slotSize, device.FirmwareVersion);
            if (device.TiCcFirmwareVersion != null)
                Seed(cc = Enumerable.Repeat((byte)0xFF, 0x40000).ToArray(), 0, device.TiCcFirmwareVersion);
        }

        // Puts an image of the running version at the address (what the device was shipped with); returns its size.
        static int Seed(byte[] flash, int address, string version)
        {
            var image = Encoding.ASCII.GetBytes("OBVARO-FW " + string.Join(".", Version(version, "")) + "\n");
            image.CopyTo(flash, address);
            return image.Length;
        }

        static int[] ImageVersion(byte[] flash, int address) => Version(Encoding.ASCII.GetString(flash, address, 40), "^OBVARO-FW ");

        public byte[] Memory => mem;

        public byte[] TiCcMemory => cc;

        public ObvaRo4ProtocolHandler.ReturnMsg Handle(NativeMessageType cmd, byte[] data, bool waitForReply)
        {
            ObvaRo4ProtocolHandler.ReturnMsg reply;
            lock (this) reply = Answer(cmd, data ?? new byte[0]);
            return waitForReply ? reply : null;
        }

        // Boots the factory image or else the application image (the factory one when there is none); a TI CC
        // co-processor boots what is in its flash. The device then runs those versions.
        internal void Boot(bool factory)
        {
            lock (this)
            {
                transfers.Clear();
                tiInfoRequested = false;
                hexBase = 0;
                int slot = !factory && sizes[1] >= 0 ? 1 : 0;
                device.FirmwareVersion = string.Join(".", ImageVersion(mem, slot * slotSize)) + Copyright;
                if (cc != null) device.TiCcFirmwareVersion = string.Join(".", ImageVersion(cc, 0)) + Copyright;
            }
        }

        const string Copyright = " (c) ObvaRo Ltd";

        static int[] Version(string text, string prefix)
        {
            var m = Regex.Match(text ?? "", prefix + @"(\d+)\.(\d+)(?:\.(\d+))?");
            return m.Success ? new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0 } : new int[3];
        }

        static ObvaRo4ProtocolHandler.ReturnMsg Reply(int status, byte[] data = null) =>
            new ObvaRo4ProtocolHandler.ReturnMsg { nativeMsgType = (byte)status, data = data ?? new byte[0] };

        bool IsMk3 => LocationInfo.IsMKIII(device.RRType);

        static int IntArg(byte[] data) => data.Length == 4 ? BitConverter.ToInt32(data, 0) : -1;

        ObvaRo4ProtocolHandler.ReturnMsg Answer(NativeMessageType cmd, byte[] data)
        {
            Transfer t;
            transfers.TryGetValue(cmd, out t);
            int n;
            switch (cmd)
            {
                case NativeMessageType.ID_ECHO:
                    return data.Length == 4 ? Reply(9, BitConverter.GetBytes(BitConverter.ToInt32(data, 0) + 1)) : Reply(99);
                case NativeMessageType.ID_ERASE:
                    n = IntArg(data);
                    if (n < 0 || n >= SlotCount) return Reply(99);
                    if (sizes[n] < 0) return Reply(98);
                    EraseSlot(n);
                    return Reply(1);
                case NativeMessageType.FLASHLIB_GET_FLASH_INFO_C:
                    return Reply(1, FlashInfo());
                case NativeMessageType.FLASHLIB_GET_TI_CC_FIRMWARE_INFO:
                    if (cc == null) return Reply(99);
                    // The first message makes the module fetch its firmware information, the second returns it.
                    tiInfoRequested = !tiInfoRequested;
                    if (tiInfoRequested) return Reply(1);
                    var v = Version(device.TiCcFirmwareVersion, "");
                    return Reply(1, new[] { (byte)((v[0] & 7) << 5 | (v[1] & 7) << 2 | v[2] & 3), tiFirmwareType });
                case NativeMessageType.FLASHLIB_WRITE_IMAGE:
                    if (t != null) return Receive(cmd, t, data);
                    n = data.Length == 8 ? BitConverter.ToInt32(data, 0) : -1;
                    int length = data.Length == 8 ? BitConverter.ToInt32(data, 4) : -1;
                    if (n < 0 || n >= SlotCount || length < 0) return Reply(99);
                    if (length > slotSize) return Reply(91);
                    EraseSlot(n);
                    transfers[cmd] = new Transfer { Start = n * slotSize, Length = length, Slot = n };
                    return Reply(1);
                case NativeMessageType.FLASHLIB_READ_IMAGE:
                    if (data.Length == 0 && t != null) return Send(cmd, t);
                    n = IntArg(data);
                    if (n < 0 || n >= SlotCount) return Reply(99);
                    if (sizes[n] < 0) return Reply(98);
                    transfers[cmd] = new Transfer { Start = n * slotSize, Length = sizes[n] };
                    return Reply(1);
                case NativeMessageType.FLASHLIB_WRITE_CONFIG:
                    if (t != null) return Receive(cmd, t, data);
                    n = IntArg(data);   // the config size
                    if (n < 0) return Reply(99);
                    if (n > ConfigSize) return Reply(91);
                    transfers[cmd] = new Transfer { Start = configStart, Length = n };
                    return Reply(1);
                case NativeMessageType.FLASHLIB_READ_CONFIG:
                    if (t != null) return Send(cmd, t);
                    transfers[cmd] = new Transfer { Start = configStart, Length = ConfigSize };
                    return Reply(1);
                case NativeMessageType.FLASHLIB_WRITE_CONFIG_FORMATTED:
                    // Formatted config is the text form kept at the start of the config block (MK-III irNetBox only).
                    if (!IsMk3) return Reply(99);
                    if (data.Length >= ConfigSize) return Reply(91);
                    data.CopyTo(mem, configStart);
                    mem[configStart + data.Length] = 0;
                    return Reply(0);
                case NativeMessageType.FLASHLIB_READ_CONFIG_FORMATTED:
                    if (!IsMk3) return Reply(99);
                    if (t == null)
                    {
                        for (n = 0; n < ConfigSize && mem[configStart + n] != 0 && mem[configStart + n] != 0xFF; n++) { }
                        transfers[cmd] = t = new Transfer { Start = configStart, Length = n };
                    }
                    return Send(cmd, t);
                case NativeMessageType.FLASHLIB_WRITE_DATA_PARTITION:
                    if (data.Length < 4) return Reply(99);
                    uint offset = BitConverter.ToUInt32(data, 0);
                    if (offset + (long)data.Length - 4 > dataSize) return Reply(91);
                    Array.Copy(data, 4, mem, boot + offset, data.Length - 4);
                    return Reply(1);
                case NativeMessageType.FLASHLIB_WRITE_DATA_PARTITION_GRADUAL:
                    // An empty message opens the web data write at the start of the data partition, the next empty one ends it.
                    if (t == null)
                    {
                        if (data.Length != 0) return Reply(99);
                        transfers[cmd] = new Transfer { Start = boot, Length = dataSize, EndsOnEmpty = true };
                        return Reply(1);
                    }
                    if (data.Length != 0) return Receive(cmd, t, data);
                    transfers.Remove(cmd);
                    return Reply(1);
                case NativeMessageType.FLASHLIB_WRITE_DATA:
                    return WriteHexRecords(data);
                default:
                    return Reply(99);
            }
        }

        void EraseSlot(int slot)
        {
            for (int i = slot * slotSize; i < (slot + 1) * slotSize; i++) mem[i] = 0xFF;
            sizes[slot] = -1;
        }

        ObvaRo4ProtocolHandler.ReturnMsg Send(NativeMessageType cmd, Transfer t)
        {
            int n = Math.Min(Chunk, t.Length - t.Pos);
            var chunk = new byte[n];
            Array.Copy(mem, t.Start + t.Pos, chunk, 0, n);
            t.Pos += n;
            if (n == 0) transfers.Remove(cmd);
            return Reply(1, chunk);
        }

        ObvaRo4ProtocolHandler.ReturnMsg Receive(NativeMessageType cmd, Transfer t, byte[] data)
        {
            if (t.Pos + data.Length > t.Length)
            {
                transfers.Remove(cmd);
                return Reply(91);
            }
            data.CopyTo(mem, t.Start + t.Pos);
            t.Pos += data.Length;
            if (t.Pos == t.Length && !t.EndsOnEmpty)
            {
                transfers.Remove(cmd);
                if (t.Slot >= 0) sizes[t.Slot] = t.Length;
            }
            return Reply(1);
        }

        // Intel hex records (length, address high, address low, type, data) as HexWriter packs them; they land in the
        // TI CC co-processor's flash, or the device's own flash when it has none.
        ObvaRo4ProtocolHandler.ReturnMsg WriteHexRecords(byte[] data)
        {
            var flash = cc ?? mem;
            for (int i = 0; i < data.Length; i += 4 + data[i])
            {
                int len = i + 4 <= data.Length ? data[i] : -1;
                if (len < 0 || i + 4 + len > data.Length || (data[i + 3] == 2 || data[i + 3] == 4) && len < 2) return Reply(99);
                int ext = len >= 2 ? data[i + 4] << 8 | data[i + 5] : 0;
                switch (data[i + 3])
                {
                    case 0:
                        int address = hexBase + (data[i + 1] << 8 | data[i + 2]);
                        if (address + len > flash.Length) return Reply(91);
                        Array.Copy(data, i + 4, flash, address, len);
                        break;
                    case 1: hexBase = 0; break;
                    case 2: hexBase = ext << 4; break;
                    case 4: hexBase = ext << 16; break;
                }
            }
            return Reply(0);
        }

        byte[] FlashInfo()
        {
            var b = new List<byte>();
            Action<int> add = v => b.AddRange(BitConverter.GetBytes(v));
            add(mem.Length);
            add(flashId);
            var held = Enumerable.Range(0, SlotCount).Where(i => sizes[i] >= 0).ToList();
            add(held.Count);
            foreach (int i in held)
            {
                var v = ImageVersion(mem, i * slotSize);
                add(v[0] << 16 | v[1] << 8 | v[2]);
                add(sizes[i]);
                add(i == 0 ? 1 : 0);
                add(i * slotSize);
            }
            var fw = Encoding.UTF8.GetBytes(device.FirmwareVersion ?? "");
            b.AddRange(BitConverter.GetBytes((ushort)fw.Length));
            b.AddRange(fw);
            foreach (int v in new[] { dataSize / PageSize, dataSize / SectorSize, PageSize, dataSize, SectorSize, boot, boot - 1 })
                add(v);
            return b.ToArray();
        }
    }
}
