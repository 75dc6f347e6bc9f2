/*
 * Sort orders for a device list: unsorted, or by name or IP in either direction.
 */
namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    public enum PrepareDriveModuleSortTypeEnum
    {
        Unsorted,
        NameAscending,
        NameDescending,
        IpAscending,
        IpDescending
    }
}
