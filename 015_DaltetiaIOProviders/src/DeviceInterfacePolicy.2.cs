#nullable enable
#pragma warning disable CA1416 // Platform Compatibility
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Exported under a contract name, so importers must ask for "device.interface.policy" and not
    /// the bare type.
    /// </summary>
    [Export("device.interface.policy", typeof(IDeviceInterfacePolicy))]
    [PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class DeviceInterfacePolicy : IDeviceInterfacePolicy
    {
        private List<IInterfaceInfo> _interfaces;


        [ImportingConstructor]
        public DeviceInterfacePolicy(ExportFactory<IDeviceModelFactory> factory)
        {
            // The factory export lives only long enough to read all interface info; the list is
            // kept and the export disposed.
            var exported = factory.CreateExport();
            _interfaces = exported.Value.FetchAllInterfaceInfo().ToList();
            exported.Dispose();
        }


        /// <summary>
        ///  Determines if the device of the specified <paramref name="info"/> is supported
        ///  based on the value of its <see cref="IDeviceInfo.ModelNo"/> property.
        /// </summary>
        /// <param name="info">The <see cref="IDeviceInfo"/> from which to determine if the model is supported.</param>
        /// <returns>a bool</returns>
        public bool IsModelSupported(IDeviceInfo info) => _interfaces.Any(i => i.ModelNumber == info.ModelNo);


        /// <summary>
        ///  Determines if the device of the specified <paramref name="info"/> is obsolete
        ///  based on the value of its <see cref="IDeviceInfo.InterfaceNo"/> property.<para/>
        /// </summary>
        /// <param name="info">The <see cref="IDeviceInfo"/> from which to determine if the interface and its firmware is in use.</param>
        /// <returns>a bool</returns>
        public bool IsObsolete(IDeviceInfo info)
        {
            // A model can have several interface entries; the lowest one is the oldest still
            // supported.
            var collection = _interfaces
                .Where(i => i.ModelNumber == info.ModelNo)
                .ToList();

            if (!collection.Any())
            {
                // An unknown model throws, so callers should check IsModelSupported first.
                throw new InvalidOperationException();
            }

            var minimumSupportedInterfaceNumber = collection.Min(i => i.InterfaceNumber);
            // Example: known interfaces 3 and 5 for a model, a device on interface 2 is obsolete,
            // one on 3 is not.
            return info.InterfaceNo < minimumSupportedInterfaceNumber;
        }

        /// <summary>
        ///  Determines if the device of the specified <paramref name="info"/> is <i>legal</i> based
        ///  on the value of its <see cref="IDeviceInfo.ModelNo"/> and <see cref="IDeviceInfo.InterfaceNo"/>
        ///  properties.
        /// </summary>
        /// <param name="info">The <see cref="IDeviceInfo"/> from which to determine legality.</param>
        /// <returns>a bool</returns>
        public bool IsLegal(IDeviceInfo info) => info.ModelNo.ToString().Length == 4 && info.InterfaceNo >= 1;


        /// <summary>
        ///  Determines if the device of the specified <paramref name="info"/> must be downgraded.<para/>
        ///  In other words &mdash; if the device's reported interface number is higher than the
        ///  latest interface known by this client, it is considered to require to be downgraded
        ///  via firmware means.
        /// </summary>
        /// <param name="info">The <see cref="IDeviceInfo"/> from which to determine whether or not a migration is required.</param>
        /// <param name="requiredInterfaceNo">The latest interface number known by this client for the device's model.</param>
        /// <returns>a bool</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public bool DowngradeRequired(IDeviceInfo info, out int requiredInterfaceNo)
        {
            // Stays int.MinValue whenever no downgrade is required.
            requiredInterfaceNo = int.MinValue;

            var entity = _interfaces
                .Where(i => i.ModelNumber == info.ModelNo)
                .ToList();

            if (!entity.Any())
            {
                throw new InvalidOperationException();
            }

            var maxInterfaceNumber = entity.Max(i => i.InterfaceNumber);
            // Example: highest known interface 5; a device reporting 6 needs a downgrade to 5, one
            // reporting 5 or lower does not.
            if (info.InterfaceNo <= maxInterfaceNumber)
            {
                return false;
            }

            requiredInterfaceNo = maxInterfaceNumber;
            return true;
        }
    }
}
