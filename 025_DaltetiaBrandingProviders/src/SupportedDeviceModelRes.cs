/*
 * Read-only view of one device model, copied from SupportedDeviceModel by OemBrandingInfoProvider.
 */
namespace Daltetia.Branding.Providers;

using System.Diagnostics;
using Properties;

[DebuggerDisplay("{ModelNumber} {ModelName,nq} {Architecture,nq} {Inputs}x{Outputs}")]
internal sealed class SupportedDeviceModelRes : ISupportedDeviceModel
{
    public int ModelNumber { get; internal set; }

    public string ModelName { get; internal set; }

    public DeviceArchitecture Architecture { get; internal set; }

    public int Inputs { get; internal set; }

    public int Outputs { get; internal set; }

    public override string ToString()
    {
        // Formats with the SupportedDeviceModelToStringFmt resource, passing ModelNumber as {0}
        // and ModelName as {1}. Architecture and the input and output counts are left out.
        return string.Format(Resources.SupportedDeviceModelToStringFmt, this.ModelNumber, this.ModelName);
    }
}
