/*
 * Holds the string keys naming the selection policies for added virtual and physical devices.
 */
namespace Daltetia.Devices.Explorer.Module.Providers
{
    internal static class DeviceSelectionPolicyNames
    {
        public const string VirtualDevices = "virtual.device.added.selection.policy";
        public const string PhysicalDevices = "physical.device.added.selection.policy";
    }
}
