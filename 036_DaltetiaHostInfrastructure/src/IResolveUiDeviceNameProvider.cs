/*
 * Contract that produces a display name string for an IDevice.
 */
using Daltetia.IO;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    public interface IResolveUiDeviceNameProvider {
        string Parse(IDevice device);
    }
}
