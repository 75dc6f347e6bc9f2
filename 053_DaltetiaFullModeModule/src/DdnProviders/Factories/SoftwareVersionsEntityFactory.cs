using System;
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Configuration;

#nullable disable

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Factory for creating SoftwareVersions entities
    /// </summary>
    internal sealed class SoftwareVersionsEntityFactory : EntityFactoryBase
    {
        /// <summary>
        /// Only the two CRC indices are mapped; every other software versions method yields no
        /// entity.
        /// </summary>
        private readonly Dictionary<int, Func<uint, DdnMethod, EntityBase>> _methodFactories;

        /// <summary>Initialize factory mappings</summary>
        public SoftwareVersionsEntityFactory()
        {
            // Both CRCs are stored as integer entities with no conversion applied.
            _methodFactories = new Dictionary<int, Func<uint, DdnMethod, EntityBase>>()
            {
                [DdnConstants.SoftwareVersionsMethodIndices.CrcArm] = (obj, m) => CreateIntEntity<CrcArm>(obj, m),
                [DdnConstants.SoftwareVersionsMethodIndices.CrcDsp] = (obj, m) => CreateIntEntity<CrcDsp>(obj, m),
            };
        }

        /// <summary>
        /// Determines if this factory can handle the given combination
        /// </summary>
        /// <param name="objectNumber">The DDN object number</param>
        /// <param name="methodIndex">The method index</param>
        /// <returns>True if this factory can handle the combination</returns>
        public override bool CanHandle(int objectNumber, int methodIndex)
        {
            // Requires the software versions object number as well as a mapped index, since
            // indices 24 and 25 also occur under other objects.
            return objectNumber == DdnConstants.ObjectNumbers.SoftwareVersions
                   && _methodFactories.ContainsKey(methodIndex);
        }

        /// <summary>
        /// Creates a software versions entity based on the method index
        /// </summary>
        /// <param name="objectNumber">The DDN object number (should be 3 for SoftwareVersions)</param>
        /// <param name="method">The DDN method</param>
        /// <returns>The created entity or null if method not supported</returns>
        public override EntityBase CreateEntity(int objectNumber, DdnMethod method)
        {
            if (method == null) return null;

            // Dispatch uses only the method index; the object number is not rechecked, so callers
            // are expected to have gone through CanHandle first.
            if (_methodFactories.TryGetValue(method.Mindex, out var factory))
            {
                // A negative object number would wrap when cast to uint.
                return factory((uint)objectNumber, method);
            }
            
            return null;
        }
    }
}
