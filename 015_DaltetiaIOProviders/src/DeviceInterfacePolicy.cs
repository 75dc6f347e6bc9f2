/*
 * Answers model and interface-number questions from an interface list that a device model factory
 * supplies once, at construction, and that is cached from then on. IsObsolete and
 * DowngradeRequired throw for a model with no entries, so callers check IsModelSupported first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    [Export("device.interface.policy", typeof(IDeviceInterfacePolicy))]
    [PartCreationPolicy(CreationPolicy.Any)]
    sealed class DeviceInterfacePolicy : IDeviceInterfacePolicy
    {
        List<IInterfaceInfo> _interfaces;

        [ImportingConstructor]
        public DeviceInterfacePolicy(ExportFactory<IDeviceModelFactory> factory)
        {
            // The factory export is created only to read the list, and it is disposed right after
            // the copy is taken.
            var xctx=factory.CreateExport();
            
            _interfaces = xctx.Value.FetchAllInterfaceInfo().ToList();
            xctx.Dispose();
        }

        public bool IsModelSupported(IDeviceInfo info)
        {
            return _interfaces.Any(i => i.ModelNumber == info.ModelNo);
        }

        public bool IsObsolete(IDeviceInfo info)
        {
            List<IInterfaceInfo> interfaces = _interfaces.Where(i => i.ModelNumber == info.ModelNo).ToList();
            if (!interfaces.Any())
            {
                throw new InvalidOperationException();
            }
            // Example: entries with interface numbers 3 and 5 make interface 2 obsolete, but not
            // 3.
            var min = interfaces.Min(i => i.InterfaceNumber);
            return info.InterfaceNo < min;
        }

        public bool IsLegal(IDeviceInfo info)
        {
            // Only the digit count of the model number is checked, so 1234 passes and 123 fails,
            // together with a positive interface number.
            return info.ModelNo.ToString().Length == 4 &&
                   info.InterfaceNo >= 1;
        }

        public bool DowngradeRequired(IDeviceInfo info, out int requiredInterfaceNo)
        {
            requiredInterfaceNo = int.MinValue;
            List<IInterfaceInfo> interfaces = _interfaces.Where(i => i.ModelNumber == info.ModelNo).ToList();
            if (!interfaces.Any())
            {
                throw new InvalidOperationException();
            }
            // Example: entries 3 and 5, with the device reporting 7, return true and set
            // requiredInterfaceNo to 5; on false it stays int.MinValue.
            var max = interfaces.Max(i => i.InterfaceNumber);
            if (info.InterfaceNo > max)
            {
                requiredInterfaceNo = max;
                return true;
            }
            return false;
        }
    }
}
