/*
 * Contract turning a device into the name string shown in the UI.
 */
namespace Daltetia.Host.Infrastructure;

using Daltetia.IO;

public interface IResolveUiDeviceNameProvider
{
    string Parse(IDevice device);
}
