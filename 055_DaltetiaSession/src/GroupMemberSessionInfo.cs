namespace Daltetia.Session
{
    /// <summary>
    /// One stored member of a speaker group: the device key and the channel on that device.
    /// </summary>
    [System.Serializable]
    public sealed class GroupMemberSessionInfo
    {
        public string DeviceKey { get; set; }
        public int Channel { get; set; }
    }
}
