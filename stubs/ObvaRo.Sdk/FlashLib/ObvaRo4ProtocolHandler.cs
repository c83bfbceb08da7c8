// Stands in for the device SDK's ObvaRo4 protocol handler: the reply of a native command.
namespace ObvaRo.ObvaRo4
{
    public class ObvaRo4ProtocolHandler
    {
        public class ReturnMsg
        {
            public byte nativeMsgType;  // reply status of a native command
            public byte[] data;
        }
    }
}
