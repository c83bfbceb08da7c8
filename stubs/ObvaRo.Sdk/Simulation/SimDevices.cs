// Stands in for the hardware attached to the machine: the simulated devices listed in the devices file (OBVARO_DEVICES).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObvaRo.Config;
using ObvaRo.USB;

namespace ObvaRo.Simulation
{
    /// <summary>The registry of simulated devices. The devices file is a JSON array of devices; while the program
    /// runs it is re-read when it changes: a device that appears in it is plugged in / switched on, one that leaves it
    /// is gone (its state is kept for when it comes back). USB hot-plug events are raised for the XMOS USB devices.</summary>
    public static class SimDevices
    {
        internal static readonly object Sync = new object();
        private static readonly object PollLock = new object();
        private static List<SimDevice> devices = new List<SimDevice>();
        private static string path, lastText;
        private static Timer watcher;
        private static bool loaded;

        /// <summary>Every device read so far (also those no longer in the file).</summary>
        public static IReadOnlyList<SimDevice> All
        {
            get
            {
                EnsureLoaded();
                lock (Sync) return devices.ToList();
            }
        }

        public static IEnumerable<SimDevice> Present => All.Where(d => d.Present);

        /// <summary>Reads the file named by OBVARO_DEVICES the first time devices are asked for (none if it is unset).</summary>
        internal static void EnsureLoaded()
        {
            lock (Sync)
            {
                if (loaded) return;
                if (!string.IsNullOrEmpty(SdkConfig.DevicesFile)) Load(SdkConfig.DevicesFile);
                loaded = true;
            }
        }

        /// <summary>Replaces all devices by those in the file (the ones before are gone) and watches it for changes.</summary>
        public static void Load(string file)
        {
            string full = Path.GetFullPath(file);
            string text = File.ReadAllText(full);
            var list = Parse(text);
            lock (Sync)
            {
                foreach (var d in devices) d.Present = false;
                loaded = true;
                path = full;
                lastText = text;
                devices = list;
            }
            watcher?.Dispose();
            watcher = new Timer(_ => Poll(), null, 500, 500);
        }

        public static void StopWatching()
        {
            watcher?.Dispose();
            watcher = null;
        }

        private static List<SimDevice> Parse(string text)
        {
            List<SimDevice> list;
            try
            {
                list = text.Trim().Length == 0 ? new List<SimDevice>()
                                               : JArray.Parse(text).Select(o => new SimDevice((JObject)o, null)).ToList();
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException)
            {
                throw new InvalidDataException("Devices file: " + e.Message, e);
            }
            var twice = list.GroupBy(d => d.Key).FirstOrDefault(g => g.Count() > 1)?.Key
                        ?? list.Where(d => d.IPAddress != null).GroupBy(d => d.IPAddress).FirstOrDefault(g => g.Count() > 1)?.Key.ToString();
            if (twice != null) throw new InvalidDataException($"Devices file: {twice} is given to more than one device.");
            return list;
        }

        private static void Poll()
        {
            if (!Monitor.TryEnter(PollLock)) return;
            try
            {
                string text = File.Exists(path) ? File.ReadAllText(path) : "";
                if (text == lastText) return;
                var fresh = Parse(text);
                var plugged = new List<(SimDevice, bool)>();
                lock (Sync)
                {
                    lastText = text;
                    foreach (var d in fresh)
                    {
                        var known = devices.FirstOrDefault(o => o.Key == d.Key);
                        if (known == null) devices.Add(known = d);
                        else if (known.Present) continue;
                        known.Present = true;
                        plugged.Add((known, true));
                    }
                    foreach (var d in devices.Where(o => o.Present && fresh.All(f => f.Key != o.Key)))
                    {
                        d.Present = false;
                        plugged.Add((d, false));
                    }
                }
                foreach (var (d, attached) in plugged.Where(p => p.Item1.Kind == "RRXUSB" || p.Item1.Kind == "ModAdaptor"))
                    UsbDeviceFactory.UsbHotplugHandler.Raise(attached, d.SerialNumber);
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException)
            {
                // being written or not valid (yet): read again at the next poll
            }
            finally
            {
                Monitor.Exit(PollLock);
            }
        }

        internal static SimDevice FindByIp(IPAddress ip) => Present.FirstOrDefault(d => ip.Equals(d.IPAddress));

        internal static SimDevice FindByMac(byte[] mac) => Present.FirstOrDefault(d => d.MACAddress.SequenceEqual(mac));

        /// <summary>A 127.0.0.x address no device has (what the DHCP server hands out).</summary>
        internal static IPAddress FreeAddress()
        {
            var used = All.Where(d => d.IPAddress != null).Select(d => d.IPAddress).ToList();
            for (int i = 200; i < 255; i++)
            {
                var ip = new IPAddress(new byte[] { 127, 0, 0, (byte)i });
                if (!used.Contains(ip)) return ip;
            }
            throw new InvalidOperationException("No free 127.0.0.x address left.");
        }
    }
}
