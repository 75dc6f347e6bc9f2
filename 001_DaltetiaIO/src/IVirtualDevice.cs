/*
 * Identifies a virtual device by a GUID rather than a numeric handle.
 */
using System;

namespace Daltetia.IO
{
    public interface IVirtualDevice
    {
        Guid DeviceId { get; }
    }
}
