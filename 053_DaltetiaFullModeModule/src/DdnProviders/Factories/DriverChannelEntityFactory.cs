/*
 * Maps methods of driver-channel objects to entities. CanHandle requires the object number to be
 * in DdnConstants.ObjectNumbers.DriverChannels and the method index to be in the table.
 * CreateEntity looks up only the index and returns null when it is absent. The four scalar
 * readings share one linear conversion, and index 5 carries a raw log blob.
 */
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Factory for creating driver channel entities.
    /// </summary>
    internal sealed class DriverChannelEntityFactory : EntityFactoryBase
    {
        private readonly Dictionary<int, Func<uint, DdnMethod, EntityBase>> _methodFactories;

        /// <summary>
        /// Create a new driver channel entity factory.
        /// </summary>
        public DriverChannelEntityFactory()
        {
            // Type2Linear divides the parameter by 200, so 1700 gives 8.5 and -400 gives -2.0.
            // Index 5 stores the blob itself, with an empty array in place of null.
            _methodFactories = new Dictionary<int, Func<uint, DdnMethod, EntityBase>>
            {
                [0] = (obj, m) => CreateDoubleEntity<DriverLoad>(obj, m, ConversionType.Type2Linear),
                [1] = (obj, m) => CreateDoubleEntity<DriverImpedance>(obj, m, ConversionType.Type2Linear),
                [3] = (obj, m) => CreateDoubleEntity<DriverMinImpedance>(obj, m, ConversionType.Type2Linear),
                [4] = (obj, m) => CreateDoubleEntity<DriverMaxImpedance>(obj, m, ConversionType.Type2Linear),
                [5] = (obj, m) => CreateByteBlobEntity<DriverImpedanceLog>(obj, m)
            };
        }

        /// <inheritdoc/>
        public override bool CanHandle(int objectNumber, int methodIndex)
        {
            return DdnConstants.ObjectNumbers.DriverChannels.Contains(objectNumber) &&
                   _methodFactories.ContainsKey(methodIndex);
        }

        /// <inheritdoc/>
        public override EntityBase CreateEntity(int objectNumber, DdnMethod method)
        {
            if (method == null)
                return null;

            if (_methodFactories.TryGetValue(method.Mindex, out Func<uint, DdnMethod, EntityBase> factory))
            {
                // The int object number is cast to uint, so a negative one wraps; for example, -1
                // becomes 4294967295.
                return factory((uint)objectNumber, method);
            }

            return null;
        }
    }
}
