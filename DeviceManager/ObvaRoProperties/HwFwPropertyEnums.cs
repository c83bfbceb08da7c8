/*
 * Two enums name device hardware and firmware properties and the categories they belong to. Each
 * numbers its members from zero in declaration order, so inserting a member shifts the values of
 * every member after it.
 */
namespace ObvaRo.DeviceManager.ObvaRoProperties
{
    public class HwFwPropertyEnums
    {
        public enum HwFwProp  //this enum lists possible device properties...
        {
            MODULATED_FREQUENCY_OFFSET = 0,
            IDLE_MODE,
            IDLE_MODE_DISABLED,
            LOW,
            MEDIUM,
            HIGH,
            GLOBAL_DEVICE_NAME,
            DEVICE_TIME,
            DEVICE_DATE,
            SET_CLOCK_AUTOMATICALLY,
            SET_LED_COLOUR,
            SET_LED_BRIGHTNESS,
            XMOS_FIRMWARE_DOWNLOAD,
            TI_TIVA_FIRMWARE_DOWNLOAD,
            TI_CC_FIRMWARE_DOWNLOAD
        };

        /// <summary>
        /// Nothing here links HwFwProp members to these categories.
        /// </summary>
        public enum HwFwPropCat
        {
            DEVICE_INFORMATION         = 0,
            GLOBAL_CONFIGURATION,
            LED_MODE,
            IR_OUTPUT_DAC_MAPPING,
            IR_OUTPUT_DAC_LIMITS,
            NETWORK_INFORMATION,
            MODULE_INFORMATION
        }
    }
}
