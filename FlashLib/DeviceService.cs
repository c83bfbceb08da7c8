/*
 * Discovers attached devices by calling a public static parameterless FindDevices method on each
 * of three transport types through reflection, one task per type, and merges their results. The
 * merged list is cached in an instance field. The first call to FindDevices, FindDeviceByName or
 * FindDeviceByDeviceName therefore scans, and later calls on the same instance reuse that list.
 * FindDeviceAtIp bypasses the cache and queries one IP address directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.FlashLib
{
    public class DeviceService
    {
        /// <summary>
        /// Cache of the last scan; null until FindDevices completes and never cleared here, so
        /// devices attached later are not seen by this instance.
        /// </summary>
        IList<LocationInfo> devices;

        public IList<LocationInfo> FindDevices()
        {
            if (devices != null)
            {
                return devices;
            }
            var deviceTypes = new List<Type>
            {
                typeof(ObvaRo.ObvaRo4.StreamIO.IP.ObvaRo4IPStreamIO),
                typeof(ObvaRo.Module.ModuleAdaptor),
                typeof(ObvaRo.ObvaRo4.StreamIO.X.ObvaRoXUsbDevice)
            };

            var foundDevices = new List<LocationInfo>();
            var findTasks = new List<Task<object>>();
            foreach (var type in deviceTypes)
            {
                // A type without a matching public static parameterless method is skipped without
                // error.
                var method = type.GetMethod("FindDevices",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public,
                    null, Type.EmptyTypes, null);
                if (method != null)
                {
                    findTasks.Add(
                        Task.Run<object>(() => method.Invoke(null, null))
                    );
                }
            }

            // If any invoked method throws, WaitAll throws, the results of the other tasks are
            // lost and the cache stays null.
            Task.WaitAll(findTasks.ToArray());

            // Results that are null or of any other type, such as an array, are dropped by OfType.
            foreach (List<LocationInfo> found in findTasks.Select(task => task.Result).OfType<List<LocationInfo>>())
            {
                foundDevices.AddRange(found);
            }

            devices = foundDevices;
            return devices;
        }

        public LocationInfo FindDeviceAtIp(IPAddress ipAddress)
        {
            return ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(ipAddress, true);
        }

        public LocationInfo FindDeviceByName(string name)
        {
            return FindDevices().FirstOrDefault(d => d.Name == name);
        }

        public LocationInfo FindDeviceByDeviceName(string deviceName)
        {
            // Only USB location entries carry DeviceName, so devices of the other kinds never
            // match here.
            return FindDevices().OfType<ObvaRo.ObvaRo4.StreamIO.X.ObvaRoXUsbLocationInfo>().FirstOrDefault(d => d.DeviceName == deviceName);
        }
    }
}
