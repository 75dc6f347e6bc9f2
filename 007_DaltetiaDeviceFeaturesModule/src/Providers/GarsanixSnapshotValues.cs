using Daltetia.Data;
using System.Collections.Generic;

namespace Daltetia.Device.Features.Module.Providers
{
    /// <summary>
    /// One stored value for an object and method number pair, with IsBlob and Blob alongside
    /// GarsanixValue.
    /// </summary>
    internal sealed class GarsanixObjectMethodValue
    {
        public uint ObjectNumber { get; set; }
        public uint MethodNumber { get; set; }
        public int GarsanixValue { get; set; }
        public bool IsBlob { get; set; }
        public byte[] Blob { get; set; }
    }

    /// <summary>
    /// MethodValues starts as null and stays null until a caller assigns a list.
    /// </summary>
    internal sealed class GarsanixSnapshotData
    {
        public int FirmwareVersion { get; set; }
        public List<GarsanixObjectMethodValue> MethodValues { get; set; }
        public SnapName SnapshotName { get; set; }
        public SnapLock SnapshotLock { get; set; }
        public SnapData SnapshotData { get; set; }
        public uint SnapshotNumber { get; set; }
    }
}
