/*
 * Orders device view models for a list sort, using the sort type fixed at construction: by name,
 * by IP address or by rack, each ascending or descending. The non-generic Compare filters its
 * arguments to DeviceViewModelBase and then dispatches on the sort type. Each descending case is
 * the ascending comparison with its arguments swapped. IP ordering compares the dotted parts as
 * numbers, puts physical devices ahead of all other devices and falls back to names between
 * non-physical ones.
 */
using System;
using System.Collections;
using System.Linq;

using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.ModulePreset.Explorer.Module.ViewModel;
using Daltetia.Session;

namespace Daltetia.ModulePreset.Explorer.Module.Providers
{
    internal class DeviceComparer : IComparer
    {
        private readonly CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum sortOrder;

        internal DeviceComparer(CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum sortOrder)
        {
            this.sortOrder = sortOrder;
        }

        /// <summary>
        /// Any argument that is not a DeviceViewModelBase, including null, compares equal to
        /// everything, as does an unknown sort type below.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is DeviceViewModelBase lx && y is DeviceViewModelBase ly)
                return this.Compare(lx, ly);

            return 0;
        }

        private int Compare(DeviceViewModelBase x, DeviceViewModelBase y)
        {
            switch (this.sortOrder)
            {
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameAscending:
                    return CompareNames(x.DeviceName, y.DeviceName);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameDescending:
                    return CompareNames(y.DeviceName, x.DeviceName);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpAscending:
                    return this.CompareIpAddress(x, y);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpDescending:
                    return this.CompareIpAddress(y, x);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackAscending:
                    return CompareRack(x, y);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackDescending:
                    return CompareRack(y, x);
                default:
                    return 0;
            }
        }

        private int CompareRack(DeviceViewModelBase x, DeviceViewModelBase y)
        {
            // Rack location decides first, and position breaks ties only when the locations match.
            // Both values are normalized by RackFormatter before the ordinal comparison.
            var locationCompare = string.CompareOrdinal(RackFormatter.NormalizeToTwoDigits(x.RackLocation), RackFormatter.NormalizeToTwoDigits(y.RackLocation));
            if (locationCompare != 0)
                return locationCompare;

            return string.CompareOrdinal(RackFormatter.NormalizeToTwoDigits(x.RackPosition), RackFormatter.NormalizeToTwoDigits(y.RackPosition));
        }

        /// <summary>
        /// A null name sorts before any non-null one, and two nulls are equal.
        /// </summary>
        private int CompareNames(string x, string y)
        {
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            return y == null ? 1 : x.CompareTo(y);
        }

        private int[] ipAddressToIntArray(string ipAddress)
        {
            return ipAddress.Split(' ')
                .First()
                .Split('.')
                .Select(int.Parse)
                .ToArray();
        }

        private int[] ipAddressToIntArray(ViewModel.PhysicalDeviceViewModel physicalDevice)
        {
            // The formatted IpAddress is preferred; while it is blank the connection address is
            // used instead, and a connection that is not ITcpipConnection makes the cast throw.
            var ipAddress = string.IsNullOrWhiteSpace(physicalDevice.IpAddress) ? ((ITcpipConnection)physicalDevice.Device.Connection).Address.ToString() : physicalDevice.IpAddress;
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                throw new Exception($"Didn't get valid ip address for device {physicalDevice.DeviceName} {physicalDevice.ModelName} {physicalDevice.Device.DeviceInfo.FirmwareVersion}");
            }

            return this.ipAddressToIntArray(ipAddress);
        }

        /// <summary>
        /// The result is the first nonzero difference a - b. For a = [10,0,0,5] and b = [10,0,0,2]
        /// it is 3. Zip stops at the shorter array, and equal prefixes give 0.
        /// </summary>
        private int CompareIpAddressesNumerically(int[] a, int[] b)
        {
            return a
                .Zip(b, (aa, bb) => aa - bb)
                .FirstOrDefault(e => e != 0);
        }

        private int CompareIpAddress(DeviceViewModelBase x,
            DeviceViewModelBase y)
        {
            // In ascending order a physical device sorts before a non-physical one, so with the
            // swapped arguments of IpDescending the physical devices come last.
            if (x is ViewModel.PhysicalDeviceViewModel lxPhysical)
            {
                if (y is ViewModel.PhysicalDeviceViewModel lyPhysical)
                {
                    return this.CompareIpAddressesNumerically(this.ipAddressToIntArray(lxPhysical),
                        this.ipAddressToIntArray(lyPhysical));
                }

                return -1;
            }

            if (y is ViewModel.PhysicalDeviceViewModel)
                return 1;

            return x.DeviceName.CompareTo(y.DeviceName);
        }
    }
}
