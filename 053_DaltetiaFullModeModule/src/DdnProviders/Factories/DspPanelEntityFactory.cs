/*
 * Maps methods of the DSP panel diagnostics object to entities through a table from method index
 * to a creator lambda. CanHandle requires the object number to equal
 * DdnConstants.ObjectNumbers.DspPanelDiagnostics and the index to be in the table. CreateEntity
 * dispatches on the index alone and returns null for unknown indexes. Counters and versions take
 * the raw parameter, logs take the blob, and temperature, fan drive and fan speed readings go
 * through a conversion in EntityFactoryBase first.
 */
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Configuration;
using System;
using System.Collections.Generic;

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Factory for creating DSP panel entities (object 4).
    /// </summary>
    internal sealed class DspPanelEntityFactory : EntityFactoryBase
    {
        private readonly Dictionary<int, Func<uint, DdnMethod, EntityBase>> _methodFactories;

        /// <summary>
        /// Create a new DSP panel entity factory.
        /// </summary>
        public DspPanelEntityFactory()
        {
            // Type2Linear divides by 200, so a temperature parameter of 9000 gives 45.0. Fan speed
            // at index 22 uses Type1Log, 10^(parameter/4000), so 8000 gives 100.0. A converted
            // value is rounded when the entity's _value field is an int.
            _methodFactories = new Dictionary<int, Func<uint, DdnMethod, EntityBase>>
            {
                [1] = (obj, m) => CreateDoubleEntity<DspTemperature>(obj, m, ConversionType.Type2Linear),
                [4] = (obj, m) => CreateIntEntity<DspTemperatureCounter>(obj, m),
                [6] = (obj, m) => CreateIntEntity<PowerCyclesCounter>(obj, m),
                [9] = (obj, m) => CreateByteBlobEntity<TemperatureLog>(obj, m),
                [10] = (obj, m) => CreateByteBlobEntity<DspTemperatureLog>(obj, m),
                [16] = (obj, m) => CreateByteBlobEntity<SupplyLog>(obj, m),
                [18] = (obj, m) => CreateDoubleEntity<FanDrivePercent>(obj, m, ConversionType.Type2Linear),
                [22] = (obj, m) => CreateDoubleEntity<FanSpeedAmp>(obj, m, ConversionType.Type1Log),
                [23] = (obj, m) => CreateDoubleEntity<HeatsinkTemperature>(obj, m, ConversionType.Type2Linear),
                [28] = (obj, m) => CreateIntEntity<HeatsinkTemperatureCounter>(obj, m),
                [29] = (obj, m) => CreateByteBlobEntity<HeatsinkTemperatureLog>(obj, m),
                [32] = (obj, m) => CreateIntEntity<FanUnderspeedSlowCounter>(obj, m),
                [33] = (obj, m) => CreateIntEntity<FanUnderspeedFastCounter>(obj, m),
                [34] = (obj, m) => CreateIntEntity<FrontPanelFirmwareVersion>(obj, m),
                [35] = (obj, m) => CreateIntEntity<ElapsedDays>(obj, m),
                [36] = (obj, m) => CreateIntEntity<ElapsedMins>(obj, m)
            };
        }

        /// <inheritdoc/>
        public override bool CanHandle(int objectNumber, int methodIndex)
        {
            return objectNumber == DdnConstants.ObjectNumbers.DspPanelDiagnostics && _methodFactories.ContainsKey(methodIndex);
        }

        /// <inheritdoc/>
        public override EntityBase CreateEntity(int objectNumber, DdnMethod method)
        {
            if (method == null)
                return null;

            if (_methodFactories.TryGetValue(method.Mindex, out Func<uint, DdnMethod, EntityBase> factory))
            {
                // The int object number is cast to uint for the creator; a negative one wraps to a
                // large value such as 4294967295 for -1.
                return factory((uint)objectNumber, method);
            }

            return null;
        }
    }
}
