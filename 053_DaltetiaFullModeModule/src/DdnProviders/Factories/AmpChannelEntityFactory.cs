/*
 * Turns methods of amplifier-channel objects into typed entities through a table from method index
 * to a creator lambda. CanHandle accepts a pair only when the object number is in
 * DdnConstants.ObjectNumbers.AmpChannels and the index is in the table. CreateEntity looks up the
 * index alone and returns null for an index it lacks. Counters take the raw parameter, logs take
 * the blob, and index 38 passes the parameter through the Type1Log conversion of
 * EntityFactoryBase.
 */
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Factory for creating amplifier channel entities.
    /// </summary>
    internal sealed class AmpChannelEntityFactory : EntityFactoryBase
    {
        private readonly Dictionary<int, Func<uint, DdnMethod, EntityBase>> _methodFactories;

        /// <summary>
        /// Create a new amp channel entity factory.
        /// </summary>
        public AmpChannelEntityFactory()
        {
            // Type1Log computes 10^(parameter/4000), so a parameter of 4000 gives 10.0 and 0 gives
            // 1.0; if the entity's _value field is an int, the result is rounded.
            _methodFactories = new Dictionary<int, Func<uint, DdnMethod, EntityBase>>
            {
                [14] = (obj, m) => CreateIntEntity<AmpVhfMuteCounter>(obj, m),
                [15] = (obj, m) => CreateIntEntity<AmpVhfShutdownCounter>(obj, m),
                [16] = (obj, m) => CreateIntEntity<AmpOvercurrentCounter>(obj, m),
                [21] = (obj, m) => CreateByteBlobEntity<AmpGainReductionLog>(obj, m),
                [23] = (obj, m) => CreateByteBlobEntity<AmpProtectLog>(obj, m),
                [24] = (obj, m) => CreateByteBlobEntity<AmpCurrentLog>(obj, m),
                [27] = (obj, m) => CreateIntEntity<AmpDcFaultCounter>(obj, m),
                [36] = (obj, m) => CreateByteBlobEntity<AmpProtectReasonLog>(obj, m),
                [38] = (obj, m) => CreateDoubleEntity<AmpMaxPowerPerChannel>(obj, m, ConversionType.Type1Log),
                [45] = (obj, m) => CreateIntEntity<AmpOvercurrentShutdownCounter>(obj, m)
            };
        }

        /// <inheritdoc/>
        public override bool CanHandle(int objectNumber, int methodIndex)
        {
            return DdnConstants.ObjectNumbers.AmpChannels.Contains(objectNumber) &&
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
