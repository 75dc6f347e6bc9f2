/*
 * Captures a detached snapshot of a group's EQ settings: the FIR high shelf plus the bell and low
 * shelf bands, keyed by band index. One constructor reads values out of entity groups through the
 * per-band copy types. The other duplicates an existing snapshot by serializing each part and
 * reading it back, so the new instance shares no band objects with the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.Tune.Groups.Module.Providers
{
    internal sealed class EqParametersSemiDeepCopy
    {
        public Dictionary<int, LowShelfEqParametersSemiDeepCopy> LowShelfEqParams { get; set; }

        public FirHighShelfEqParametersSemiDeepCopy FirHighShelfEqParams { get; set; }

        public Dictionary<int, BellEqParametersSemiDeepCopy> BellEqParams { get; set; }

        public EqParametersSemiDeepCopy(IEnumerable<EntityGroupBase> eqCurveParams, bool isOutput)
        {
            // If the input holds no FirHighShelfEqParameters, FirstOrDefault yields null and this
            // copy keeps Frequency and Gain at 0.
            FirHighShelfEqParams = new FirHighShelfEqParametersSemiDeepCopy();
            FirHighShelfEqParams.SemiDeepCopy(eqCurveParams.OfType<FirHighShelfEqParameters>().FirstOrDefault());

            BellEqParams = new Dictionary<int, BellEqParametersSemiDeepCopy>();
            foreach (var parameters in eqCurveParams.OfType<BellEqParameters>())
            {
                var output = new BellEqParametersSemiDeepCopy();
                output.SemiDeepCopy(parameters);
                // Add throws ArgumentException if two bell entities share the same Index.
                BellEqParams.Add(parameters.Index, output);
            }

            LowShelfEqParams = new Dictionary<int, LowShelfEqParametersSemiDeepCopy>();
            foreach (var parameters in eqCurveParams.OfType<LowShelfEqParameters>())
            {
                var output = new LowShelfEqParametersSemiDeepCopy();
                output.SemiDeepCopy(parameters);
                LowShelfEqParams.Add(parameters.Index, output);
            }
        }

        public EqParametersSemiDeepCopy(EqParametersSemiDeepCopy item)
        {
            DeepClone(item);
        }

        private void DeepClone(EqParametersSemiDeepCopy item)
        {
            LowShelfEqParams = DeepClone(item.LowShelfEqParams);
            FirHighShelfEqParams = DeepClone(item.FirHighShelfEqParams);
            BellEqParams = new Dictionary<int, BellEqParametersSemiDeepCopy>();
            foreach (var parameters in item.BellEqParams)
            {
                BellEqParams.Add(parameters.Key, DeepClone(parameters.Value));
            }
        }

        private T DeepClone<T>(T obj)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T));
                serializer.WriteObject(ms, obj);
                // Rewinds the stream so ReadObject starts at the written data rather than at its
                // end.
                ms.Position = 0;
                return (T)serializer.ReadObject(ms);
            }
        }
    }
}
