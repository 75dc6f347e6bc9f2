namespace Daltetia.Cataloguing
{
    /// <summary>
    /// One device of a session: where it came from and its captured state.
    /// </summary>
    public class SessionDevice
    {
        public SessionSourceDeviceInfo SourceDeviceInfo { get; set; }
        public DeviceSessionState DeviceState { get; set; }
    }
}
