/*
 * Orders device view models through the non-generic IComparer, by a sort mode fixed at
 * construction. The object overload passes two devices to a switch on that mode. Descending modes
 * reuse the ascending helpers with the arguments swapped. Names use string.CompareTo, rack entries
 * compare location and then position, and IP addresses compare part by part as numbers.
 */
using Daltetia.Devices.Explorer.Module.ViewModel;
using Daltetia.Host.Infrastructure;
using Daltetia.Session;
using System.Collections;
using System.Linq;

namespace Daltetia.Devices.Explorer.Module.Providers;

internal class DeviceComparer : IComparer
{
    private readonly CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum sortOrder;

    internal DeviceComparer(CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum sortOrder)
    {
        this.sortOrder = sortOrder;
    }
    
    public int Compare(object x, object y)
    {
        // Anything that is not a device view model counts as equal, so it gets no defined place in
        // the order.
        if (x is DeviceViewModelBase deviceX && y is DeviceViewModelBase deviceY)
            return Compare(deviceX, deviceY);
        else
            return 0;
    }

    private int Compare(DeviceViewModelBase x, DeviceViewModelBase y)
    {
        switch (sortOrder)
        {
            case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameAscending:
                return x.DeviceName.CompareTo(y.DeviceName);
            case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameDescending:
                return y.DeviceName.CompareTo(x.DeviceName);
            case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpAscending:
                return CompareIpAddress(x, y);
            case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpDescending:
                return CompareIpAddress(y, x);
            case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackAscending:
                return CompareRack(x, y);
            case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackDescending:
                return CompareRack(y, x);

            // An unhandled sort mode leaves every pair equal.
            default:
                return 0;
        }
    }

    private int CompareRack(DeviceViewModelBase x, DeviceViewModelBase y)
    {
        string numericSortingFormatX = RackFormatter.NormalizeToTwoDigits(x.RackLocation);
        string numericSortingFormatY = RackFormatter.NormalizeToTwoDigits(y.RackLocation);
        int sorted = string.CompareOrdinal(numericSortingFormatX, numericSortingFormatY);
        // Position only breaks ties between equal locations, and both are compared ordinally after
        // RackFormatter.NormalizeToTwoDigits.
        if (sorted != 0) return sorted;

        numericSortingFormatX = RackFormatter.NormalizeToTwoDigits(x.RackPosition);
        numericSortingFormatY = RackFormatter.NormalizeToTwoDigits(y.RackPosition);

        return string.CompareOrdinal(numericSortingFormatX, numericSortingFormatY);
    }

    private int[] ipAddressToIntArray(string ipAddress) =>
        ipAddress.Split(' ').First().Split('.')
            .Select(int.Parse).ToArray();

    private int[] ipAddressToIntArray(PhysicalDeviceViewModel physicalDevice)
    {
        string ipAddress = physicalDevice.ipAddressString();
        return ipAddressToIntArray(ipAddress);
    }

    private int CompareIpAddressesNumerically(int[] a, int[] b) =>
        a.Zip(b, (aa, bb) => aa - bb)
         .FirstOrDefault(c => c != 0);

    /// <summary>
    /// Physical devices sort before all other devices, and the others sort among themselves by
    /// name. Swapping the arguments for descending also moves the others first.
    /// </summary>
    private int CompareIpAddress(DeviceViewModelBase x, DeviceViewModelBase y) =>
        x is PhysicalDeviceViewModel pX
            ? (y is PhysicalDeviceViewModel pY ? CompareIpAddressesNumerically(ipAddressToIntArray(pX), ipAddressToIntArray(pY)) : -1)
            : (y is PhysicalDeviceViewModel ? 1 : x.DeviceName.CompareTo(y.DeviceName));
}
