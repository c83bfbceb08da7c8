// Stands in for the device SDK's FlashLib native protocol types (message ids and the device interface).
using ObvaRo.ObvaRo4;

namespace ObvaRo.RRSystem.FlashLib
{
    public enum NativeMessageType : byte
    {
        ID_ECHO = 0x01,
        ID_ERASE = 0x02,
        FLASHLIB_GET_FLASH_INFO_C = 0x10,
        FLASHLIB_GET_FLASH_INFO_J = 0x11,
        FLASHLIB_GET_TI_CC_FIRMWARE_INFO = 0x12,
        FLASHLIB_WRITE_IMAGE = 0x20,
        FLASHLIB_READ_IMAGE = 0x21,
        FLASHLIB_WRITE_CONFIG = 0x22,
        FLASHLIB_READ_CONFIG = 0x23,
        FLASHLIB_WRITE_CONFIG_FORMATTED = 0x24,
        FLASHLIB_READ_CONFIG_FORMATTED = 0x25,
        FLASHLIB_WRITE_DATA_PARTITION = 0x26,
        FLASHLIB_WRITE_DATA_PARTITION_GRADUAL = 0x27,
        FLASHLIB_WRITE_DATA = 0x28
    }

    public interface IFlashLibDevice
    {
        ObvaRo4ProtocolHandler.ReturnMsg SendNativeCommand(NativeMessageType cmd, byte[] data, bool waitForReply);
    }
}
