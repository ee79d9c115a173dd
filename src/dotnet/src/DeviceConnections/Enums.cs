/*
 * Error categories and device-brand selectors shared by the connection code. Both DevicesType and
 * TimeTrackDevicesType have a single member, ANVIZ.
 */
namespace DeviceConnections
{
    public enum LastError
    {
        /// <summary>
        /// Declared first, ERROR_UNDEFINED has underlying value 0, so it is what default(LastError)
        /// and an unset LastError field hold.
        /// </summary>
        ERROR_UNDEFINED,
        ERROR_ON_CONNECT,
        ERROR_ON_DISCONNECT,
        ERROR_SETTING_USER_INFO,
        ERROR_GETTING_USERS,
        ERROR_GETTING_SINGLE_USER,
        ERROR_PUTTING_TEMPLATE,
        ERROR_DELETING_ENROLL_DATA,
        ERROR_GETTING_MOVIMENTS,
        ERROR_FILL_MEMORY_ATTENDANCE,
        ERROR_SETTING_DEVTIME,
        ERROR_SETTING_TIME_ATRIBUTES,
        ERROR_RESTART_DEVICE,
        ERROR_OPEN_LOCK,
        ERROR_GETTING_DEVICE_INFO,
        ERROR_GETTING_DEVICE_STATUS,
        ERROR_FIRMWARE_VERSION,
        ERROR_GETTING_PRODUCT_CODE,
        ERROR_BEEP,
        ERROR_REPRODUCE_SOUND,
        ERROR_CLEAR_LCD,
        ERROR_WRITE_LCD,
        ERROR_NOT_ALLOWED
    }

    public enum DevicesType
    {
        ANVIZ
    }

    public enum TimeTrackDevicesType
    {
        ANVIZ
    }
}
