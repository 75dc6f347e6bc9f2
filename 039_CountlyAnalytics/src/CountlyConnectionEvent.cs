/*
 * Connection states whose member names DeviceConnection.RecordConnection sends as event names.
 */
namespace CountlyAnalytics
{
    public enum CountlyConnectionEvent
    {
        DeviceConnected,
        DeviceDisconnected,
        DeviceTerminated,
        DeviceUnavailable
    }
}
