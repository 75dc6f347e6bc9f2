/*
 * Orders device view models for a non-generic comparer consumer by one sort setting fixed at
 * construction. Compare(object, object) casts both arguments and passes them to a switch over that
 * setting. Descending cases swap the arguments instead of negating a result. Names use string
 * CompareTo, and racks compare normalized location and then position ordinally. IP sorting
 * compares dotted octets numerically and places physical devices before all others.
 */
using System;
using System.Collections;
using System.Linq;
using Daltetia.Devices.Explorer.Module.ViewModel;
using Daltetia.Host.Infrastructure;
using Daltetia.Session;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    internal class DeviceComparer : IComparer
    {
        readonly CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum sortOrder;

        internal DeviceComparer(CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum sortOrder)
        {
            this.sortOrder = sortOrder;
        }

        public int Compare(object x, object y)
        {
            var deviceViewX = x as DeviceViewModelBase;
            var deviceViewY = y as DeviceViewModelBase;
            // If either argument is not a DeviceViewModelBase, including null, the pair is treated
            // as equal.
            if (deviceViewX != null && deviceViewY != null)
                return Compare(deviceViewX, deviceViewY);
            return 0;
        }

        private int Compare(DeviceViewModelBase x, DeviceViewModelBase y)
        {
            switch (sortOrder)
            {
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.DeviceNameAsc:
                    return x.DeviceName.CompareTo(y.DeviceName);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.DeviceNameDesc:
                    return y.DeviceName.CompareTo(x.DeviceName);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IPAdressAsc:
                    return CompareIpAddress(x, y);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IPAdressDesc:
                    return CompareIpAddress(y, x);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackLocationAsc:
                    return CompareRack(x, y);
                case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackLocationDesc:
                    return CompareRack(y, x);
            }
            // A sort setting not handled above makes every pair compare as equal.
            return 0;
        }

        private int CompareRack(DeviceViewModelBase x, DeviceViewModelBase y)
        {
            // Location decides first; position only breaks ties between devices in the same
            // location.
            int locationOrder = string.CompareOrdinal(RackFormatter.NormalizeToTwoDigits(x.RackLocation), RackFormatter.NormalizeToTwoDigits(y.RackLocation));
            if (locationOrder != 0)
                return locationOrder;

            return string.CompareOrdinal(RackFormatter.NormalizeToTwoDigits(x.RackPosition), RackFormatter.NormalizeToTwoDigits(y.RackPosition));
        }
		
		private int[] ipAddressToIntArray(string ipAddress)
		{

			return ipAddress.Split(' ').First().Split('.').Select(int.Parse).ToArray();
		}
		private int[] ipAddressToIntArray(PhysicalDeviceViewModel physicalDevice)
		{
			string ipAddress = physicalDevice.ipAddressString();
			return ipAddressToIntArray(ipAddress);
		}
		private int CompareIpAddressesNumerically(int[] a, int[] b)
		{			
			return a.Zip(b, (aa, bb) => aa - bb).FirstOrDefault(c => c != 0);
		}

		/// <summary>
		/// Physical devices sort before non-physical ones, and two non-physical devices fall back
		/// to name order.
		/// </summary>
		private int CompareIpAddress(DeviceViewModelBase x, DeviceViewModelBase y)
		{
			PhysicalDeviceViewModel physicalDeviceViewX = x as PhysicalDeviceViewModel;
			if (physicalDeviceViewX != null)
			{
				PhysicalDeviceViewModel physicalDeviceViewY = y as PhysicalDeviceViewModel;
				if (physicalDeviceViewY != null)
					return CompareIpAddressesNumerically(ipAddressToIntArray(physicalDeviceViewX), ipAddressToIntArray(physicalDeviceViewY));
				else
					return -1;
			}
			else if (y is PhysicalDeviceViewModel)
				return 1;
			else
				return x.DeviceName.CompareTo(y.DeviceName);
		}
    }
}
