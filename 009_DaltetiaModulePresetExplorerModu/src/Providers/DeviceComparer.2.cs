/*
 * Orders device view models by name, IP address or rack, ascending or descending, using the mode
 * fixed at construction. The object-typed Compare accepts only DeviceViewModelBase pairs and
 * dispatches on that mode. Descending modes reuse the ascending helpers with the operands swapped.
 * IP ordering parses each address into octets and compares them numerically, and puts physical
 * devices before all others.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.ModulePreset.Explorer.Module.ViewModel;
using System;
using System.Collections;
using System.Linq;
using static Daltetia.Session.CurrentSessionConfiguration;

namespace Daltetia.ModulePreset.Explorer.Module.Providers
{
  class DeviceComparer : IComparer
  {
    private readonly PrepareDriveModuleSortTypeEnum sortOrder;

    internal DeviceComparer(PrepareDriveModuleSortTypeEnum sortOrder)
    {
      this.sortOrder = sortOrder;
    }

    public int Compare(object x, object y)
    {
      DeviceViewModelBase dvmb_x;
      DeviceViewModelBase dvmb_y;
      // If either argument is null or not a DeviceViewModelBase, the pair counts as equal.
      if ((dvmb_x = x as DeviceViewModelBase) != null && (dvmb_y = y as DeviceViewModelBase) != null)
        return Compare(dvmb_x, dvmb_y);

      return 0;
    }

      private int Compare(DeviceViewModelBase x, DeviceViewModelBase y)
    {
      switch (sortOrder)
      {
        case PrepareDriveModuleSortTypeEnum.DEVICE_NAME_ASCEND:
          return CompareNames(x.DeviceName, y.DeviceName);
        case PrepareDriveModuleSortTypeEnum.DEVICE_NAME_DESCEND:
          return CompareNames(y.DeviceName, x.DeviceName);
        case PrepareDriveModuleSortTypeEnum.IP_ASCEND:
          return CompareIpAddress(x, y);
        case PrepareDriveModuleSortTypeEnum.IP_DESCEND:
          return CompareIpAddress(y, x);
        case PrepareDriveModuleSortTypeEnum.RACK_LEVEL_ASCEND:
          return CompareRack(x, y);
        case PrepareDriveModuleSortTypeEnum.RACK_LEVEL_DESCEND:
          return CompareRack(y, x);
      }
      // A sort mode outside the six handled cases makes every pair compare equal.
      return 0;
    }

    private int CompareRack(
      DeviceViewModelBase x,
      DeviceViewModelBase y)
    {
      // Rack location decides first, and rack position only breaks ties; both are compared
      // ordinally after RackFormatter normalization.
      var result = string.CompareOrdinal(RackFormatter.NormalizeToTwoDigits(x.RackLocation), RackFormatter.NormalizeToTwoDigits(y.RackLocation));
      return result != 0
        ? result
        : string.CompareOrdinal(RackFormatter.NormalizeToTwoDigits(x.RackPosition), RackFormatter.NormalizeToTwoDigits(y.RackPosition));
    }

    private int CompareNames(string x, string y)
    {
      // A null name sorts before any non-null name, and two nulls are equal; otherwise
      // string.CompareTo compares them culture-sensitively.
      if (x == null)
      {
        if (y == null)
          return 0;
        return -1;
      }

      if (y == null)
        return 1;

      return x.CompareTo(y);
    }

    private int[] ipAddressToIntArray(string ipAddress)
    {
      return ipAddress.Split(' ') // needed, because we are using an IP address with a subnet mask, e.g. 192.168.0.8 / 255.255.255.0
        .First()
        .Split('.')
        .Select(int.Parse)
        .ToArray();
    }

    private int[] ipAddressToIntArray(PhysicalDeviceViewModel physicalDevice)
    {
      // The view model's own IpAddress string wins; otherwise the device connection is cast to
      // ITcpipConnection, and the cast throws if it is another type.
      var address = !string.IsNullOrWhiteSpace(physicalDevice.IpAddress)
        ? physicalDevice.IpAddress
        : ((ITcpipConnection)physicalDevice.Device.Connection).Address.ToString();
      if (string.IsNullOrWhiteSpace(address))
      {
        throw new Exception($"Didn't get valid ip address for device {physicalDevice.DeviceName} {physicalDevice.ModelName} {physicalDevice.Device.DeviceInfo.FirmwareVersion}");
      }

      return ipAddressToIntArray(address);
    }

    private int CompareIpAddressesNumerically(int[] a, int[] b)
    {
      // Returns the first nonzero octet difference, or 0 if all match; [192,168,0,8] against
      // [192,168,0,12] gives -4. Zip stops at the shorter array.
      return a.Zip(b,
          (aa, bb) => aa - bb)
          .FirstOrDefault(e => e != 0);
    }

    private int CompareIpAddress(DeviceViewModelBase x, DeviceViewModelBase y)
    {
      // Physical devices sort before non-physical ones, and two non-physical devices fall back to
      // comparing names.
      if (x is PhysicalDeviceViewModel &&
          y is PhysicalDeviceViewModel)
      {
        return CompareIpAddressesNumerically(ipAddressToIntArray((PhysicalDeviceViewModel)x), ipAddressToIntArray((PhysicalDeviceViewModel)y));
      }
      else if (x is PhysicalDeviceViewModel)
        return -1;
      else if (y is PhysicalDeviceViewModel)
        return 1;

      return x.DeviceName.CompareTo(y.DeviceName);
    }
  }
}
