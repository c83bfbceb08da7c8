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
        IList<LocationInfo> devices;

        public IList<LocationInfo> FindDevices()
        {
            if (devices != null)
            {
                return devices;
            }
            var lis = new List<Type>
            {
                typeof(ObvaRo.ObvaRo4.StreamIO.IP.ObvaRo4IPStreamIO),
                typeof(ObvaRo.Module.ModuleAdaptor),
                typeof(ObvaRo.ObvaRo4.StreamIO.X.ObvaRoXUsbDevice)
            };

            var lis2 = new List<LocationInfo>();
            var tasklis = new List<Task<object>>();
            foreach (var type in lis)
            {
                var method = type.GetMethod("FindDevices",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public,
                    null, Type.EmptyTypes, null);
                if (method != null)
                {
                    tasklis.Add(
                        Task.Run<object>(() => method.Invoke(null, null))
                    );
                }
            }

            Task.WaitAll(tasklis.ToArray());

            foreach (List<LocationInfo> l in tasklis.Select(task => task.Result).OfType<List<LocationInfo>>())
            {
                lis2.AddRange(l);
            }

            devices = lis2;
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
            return FindDevices().OfType<ObvaRo.ObvaRo4.StreamIO.X.ObvaRoXUsbLocationInfo>().FirstOrDefault(d => d.DeviceName == deviceName);
        }
    }
}
