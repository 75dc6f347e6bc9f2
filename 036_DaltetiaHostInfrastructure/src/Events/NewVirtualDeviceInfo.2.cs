/*
 * Mutable transfer object holding the model and interface numbers, names, architecture, channel
 * counts, Dante flag and OEM brand fields for a virtual device to be created. Every property is a
 * plain auto-property with no validation or defaults beyond the type defaults.
 */
namespace Daltetia.Host.Infrastructure.Events;

using Daltetia.Branding;

/// <summary>
///  Transient virtual LogicalDevice info tranfer class for the LogicalDeviceFactory.
/// </summary>
public sealed class NewVirtualDeviceInfo
{
    public int ModelNo { get; set; }
    public int InterfaceNo { get; set; }
    public string DeviceName { get; set; }
    public string OemModelName { get; set; }
    public DeviceArchitecture Architecture { get; set; }
    public int InputChannelCount { get; set; }
    public int OutputChannelCount { get; set; }
    public bool IsDanteInstalled { get; set; }
    public string OemBrandId { get; set; }
    public string OemBrandName { get; set; }
}
