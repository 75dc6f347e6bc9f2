/*
 * Creates a SessionDevice for a given IDevice through one factory method.
 */
using Daltetia.IO;

namespace Daltetia.Cataloguing
{
    public interface IDeviceSessionProvider
    {
        SessionDevice Create(IDevice device);
    }
}
