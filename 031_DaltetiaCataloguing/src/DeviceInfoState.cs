using System;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// The stored record of one device of a saved session ("sessionDevices" collection). The
    /// serialized device state is held inline in DeviceState, or in the database's file storage
    /// under DeviceStateFileId when it is too large for a document.
    /// </summary>
    public class DeviceInfoState
    {
        /// <summary>
        /// A new record has its own id before it is inserted.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid SessionId { get; set; }
        public int SchemaVersion { get; set; }
        public SessionSourceDeviceInfo SourceInfo { get; set; }
        public byte[] DeviceState { get; set; }
        public string DeviceStateFileId { get; set; }
    }
}
