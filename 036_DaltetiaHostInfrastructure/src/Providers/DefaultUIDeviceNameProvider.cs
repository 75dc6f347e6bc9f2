/*
 * Builds a display name from the device's layout name, with null characters stripped, and its OEM
 * model name. If both are present they are joined as name/model. If only one is present it is used
 * alone. If both are empty or whitespace the result is "Unnamed Device".
 */
#nullable enable

using System.ComponentModel.Composition;
using Daltetia.IO;
namespace Daltetia.Host.Infrastructure.Providers;

[Export(typeof(IResolveUiDeviceNameProvider))]
[PartCreationPolicy(CreationPolicy.Any)]
internal sealed class DefaultUIDeviceNameProvider: IResolveUiDeviceNameProvider
{
    public string Parse(IDevice device)
    {
        string? name = device.Layout.DeviceName.Value.Replace("\0", "");
        
        string? desc = device.DeviceInfo.OemModelName;

        if (string.IsNullOrWhiteSpace(name))
        {
            name = desc;
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(desc))
            {
                // For example, a layout name of "Amp\0\0" and a model of "X1" give "Amp/X1".
                name = $"{name}/{desc}";
            }
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            name = "Unnamed Device";
        }
        
        return name;
    }
}
