/*
 * Maps methods of the device-settings object to entities through a table from method index to a
 * creator lambda. CanHandle requires the object number to equal
 * DdnConstants.ObjectNumbers.DeviceSettings and the index to be in the table. CreateEntity
 * dispatches on the index alone and returns null for unknown indexes.
 */
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Configuration;
using System;
using System.Collections.Generic;

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Factory for creating device settings entities (object 1).
    /// </summary>
    internal sealed class DeviceSettingsEntityFactory : EntityFactoryBase
    {
        private readonly Dictionary<int, Func<uint, DdnMethod, EntityBase>> _methodFactories;

        /// <summary>
        /// Create a new device settings entity factory.
        /// </summary>
        public DeviceSettingsEntityFactory()
        {
            // Indexes 2, 7 and 8 read the blob up to its first zero byte, one char per byte, so a
            // null or empty blob yields an empty string. Index 19 is true for any nonzero
            // parameter, including -1.
            _methodFactories = new Dictionary<int, Func<uint, DdnMethod, EntityBase>>
            {
                [0] = (obj, m) => CreateIntEntity<DevVersion>(obj, m),
                [2] = (obj, m) => CreateStringBlobEntity<DevBanner>(obj, m),
                [3] = (obj, m) => CreateIntEntity<DevHardwareVersion>(obj, m),
                [7] = (obj, m) => CreateStringBlobEntity<DevName>(obj, m),
                [8] = (obj, m) => CreateStringBlobEntity<DevConfigName>(obj, m),
                [19] = (obj, m) => CreateBoolEntity<DevSecure>(obj, m)
            };
        }

        /// <inheritdoc/>
        public override bool CanHandle(int objectNumber, int methodIndex)
        {
            return objectNumber == DdnConstants.ObjectNumbers.DeviceSettings && _methodFactories.ContainsKey(methodIndex);
        }

        /// <inheritdoc/>
        public override EntityBase CreateEntity(int objectNumber, DdnMethod method)
        {
            if (method == null)
                return null;

            if (_methodFactories.TryGetValue(method.Mindex, out Func<uint, DdnMethod, EntityBase> factory))
            {
                return factory((uint)objectNumber, method);
            }

            return null;
        }
    }
}
