namespace Daltetia.StackLib
{
    /// <summary>
    /// Method indexes on a device's object 1 (DOM) that cNetwork reads from its replies (CheckConnection)
    /// or registers for (RegisterAlert). 0, 2, 3, 7 and 8 are version, model name (banner), hardware
    /// version, device name and configuration name as object 1's method table in the device files
    /// holds them (053 DeviceSettingsEntityFactory); the others take free indexes, clear of those the
    /// program sends to otherwise (9 OEM password, 11 overlay, 19 secure, 20, 24 layer flush, 42 log
    /// alerts).
    /// </summary>
    public enum eDomMethods
    {
        GET_VERSION = 0,
        GET_DEVICE_TYPE = 1,
        GET_MODEL_NAME = 2,
        GET_HARDWARE_VERSION = 3,
        NET_ECHO = 4,
        GET_UID = 5,
        AO_HOP_ROLE_1 = 6,
        GET_DEVICE_NAME = 7,
        GET_CONFIGURATION_NAME = 8,
        AO_SUM_ALARM = 10,
        AO_POWER_OUT = 12,
        AO_FIRMATTENUATION_OUT = 13,
        AO_COMPRESSION_OUT = 14,
        AO_FLEX_PORT0_RAT = 15
    }
}
