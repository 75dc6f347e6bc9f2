/*
 * Turns methods of the power supply object (number 9) into typed entities. The constructor builds
 * a table that maps each supported method index to a delegate calling a base-class helper.
 * Counters become int entities, logs become byte-blob entities, and measured values become double
 * entities with a chosen conversion. CanHandle and CreateEntity read the same table, so one new
 * entry enables both. EntityFactoryRegistry calls CanHandle before CreateEntity and caches the
 * matched factory for each object/index pair.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Configuration;

#nullable disable

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Factory for creating PowerSupply entities
    /// </summary>
    internal sealed class PowerSupplyEntityFactory : EntityFactoryBase
    {
        /// <summary>
        /// Keyed by method index. Each delegate gets the object number as uint along with the
        /// method. Entries are never changed after construction.
        /// </summary>
        private readonly Dictionary<int, Func<uint, DdnMethod, EntityBase>> _methodFactories;

        /// <summary>Initialize factory mappings</summary>
        public PowerSupplyEntityFactory()
        {
            // Temperature, power and mains current use Type2Linear. Fan speed, peak supply volts
            // and both rail voltages use Type1Log. Counters and logs take no conversion. Indices
            // 9, 24 and 47 produce byte-blob logs.
            _methodFactories = new Dictionary<int, Func<uint, DdnMethod, EntityBase>>()
            {
                [DdnConstants.PowerSupplyMethodIndices.PsuTemperature] = (obj, m) => CreateDoubleEntity<PsuTemperature>(obj, m, ConversionType.Type2Linear),
                [DdnConstants.PowerSupplyMethodIndices.PsuDangerTemperatureCounter] = (obj, m) => CreateIntEntity<PsuDangerTemperatureCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.Power] = (obj, m) => CreateDoubleEntity<Power>(obj, m, ConversionType.Type2Linear),
                [DdnConstants.PowerSupplyMethodIndices.PsuTemperatureLog] = (obj, m) => CreateByteBlobEntity<PsuTemperatureLog>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.OverDangerPowerCounter] = (obj, m) => CreateIntEntity<OverDangerPowerCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.BrownOutCounter] = (obj, m) => CreateIntEntity<BrownOutCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.OvervoltageCounter] = (obj, m) => CreateIntEntity<OvervoltageCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.PsuFanUnderspeedSlowCounter] = (obj, m) => CreateIntEntity<PsuFanUnderspeedSlowCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.PsuFanUnderspeedFastCounter] = (obj, m) => CreateIntEntity<PsuFanUnderspeedFastCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.PsuFanSpeed] = (obj, m) => CreateDoubleEntity<PsuFanSpeed>(obj, m, ConversionType.Type1Log),
                [DdnConstants.PowerSupplyMethodIndices.StartFailCounter] = (obj, m) => CreateIntEntity<StartFailCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.SupplyCurrentLog] = (obj, m) => CreateByteBlobEntity<SupplyCurrentLog>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.MainsSupplyCurrent] = (obj, m) => CreateDoubleEntity<MainsSupplyCurrent>(obj, m, ConversionType.Type2Linear),
                [DdnConstants.PowerSupplyMethodIndices.SupplyVoltsPeak] = (obj, m) => CreateDoubleEntity<SupplyVoltsPeak>(obj, m, ConversionType.Type1Log),
                [DdnConstants.PowerSupplyMethodIndices.HtOverDangerVoltageCounter] = (obj, m) => CreateIntEntity<HtOverDangerVoltageCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.HtUnderVoltageCounter] = (obj, m) => CreateIntEntity<HtUnderVoltageCounter>(obj, m),
                [DdnConstants.PowerSupplyMethodIndices.HtRailVoltagePlus] = (obj, m) => CreateDoubleEntity<HtRailVoltagePlus>(obj, m, ConversionType.Type1Log),
                [DdnConstants.PowerSupplyMethodIndices.HtRailVoltageMinus] = (obj, m) => CreateDoubleEntity<HtRailVoltageMinus>(obj, m, ConversionType.Type1Log),
                [DdnConstants.PowerSupplyMethodIndices.PowerLog] = (obj, m) => CreateByteBlobEntity<PowerLog>(obj, m),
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
            // Both tests are required. Indices such as 1, 4 and 9 also exist under the DSP panel
            // object, and the object check stops this factory from claiming them.
            return objectNumber == DdnConstants.ObjectNumbers.PowerSupply
                   && _methodFactories.ContainsKey(methodIndex);
        }

        /// <summary>
        /// Creates a power supply entity based on the method index
        /// </summary>
        /// <param name="objectNumber">The DDN object number (should be 9 for PowerSupply)</param>
        /// <param name="method">The DDN method</param>
        /// <returns>The created entity or null if method not supported</returns>
        public override EntityBase CreateEntity(int objectNumber, DdnMethod method)
        {
            // A null method yields null, just as an unsupported index does.
            if (method == null) return null;

            // Only the method index is looked up here, and the object number is passed through
            // unchecked. The object test lives in CanHandle, which the registry runs first.
            if (_methodFactories.TryGetValue(method.Mindex, out var factory))
            {
                // The object number is cast to uint: 9 becomes 9u for the entity.
                return factory((uint)objectNumber, method);
            }
            
            // An unsupported index returns null rather than throwing. The registry hands this null
            // back to its caller.
            return null;
        }
    }
}
