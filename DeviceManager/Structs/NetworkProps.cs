/*
 * Mutable value type, visible only inside this assembly, holding a device's network addressing;
 * IpAssignment records static, dynamic or unknown addressing.
 */
using System.Net;

namespace ObvaRo.DeviceManager.Structs
{
    public struct NetworkProps
    {
        internal string MacAddress { get; set; }
        internal IpEnum IpAssignment { get; set; }
        internal IPAddress IpAddress { get; set; }
        internal IPAddress SubnetMask { get; set; }
        internal IPAddress GatewayAddress { get; set; }
        internal enum IpEnum
        {
            Static,
            Dynamic,
            Unknown
        }
    }
}
