/*
 * Collects the bands of one EQ curve from a mixed sequence of entity groups and sorts them by
 * runtime type. The high shelf, input high-pass and FIR high shelf become single parts, while bell
 * and low-shelf bands go into dictionaries keyed by band index. The copy constructor instead
 * clones an existing instance through serializer round trips, so the new instance shares no band
 * objects with the source.
 */
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	internal class EqParametersSemiDeepCopy
	{
		/// <summary>
		/// isOutput reaches only the bell and low-shelf copies; the three single parts always read
		/// their own fixed entity sets.
		/// </summary>
		public EqParametersSemiDeepCopy(IEnumerable<EntityGroupBase> eqCurveParams, bool isOutput)
		{
			// With no matching group, FirstOrDefault yields null and the part stays a
			// default-valued object rather than null.
			HighShelfEqParams = new HighShelfEqParametersSemiDeepCopy();
			HighShelfEqParams
				.SemiDeepCopy(
					eqCurveParams
					.OfType<HighShelfEqParameters>()
					.FirstOrDefault());

			InputHighPassParams = new InputHighPassEqParametersSemiDeepCopy();
			InputHighPassParams
				.SemiDeepCopy(
					eqCurveParams
					.OfType<InputHighPassEqParameters>()
					.FirstOrDefault());

			FirHighShelfEqParams = new FirHighShelfEqParametersSemiDeepCopy();
			FirHighShelfEqParams
				.SemiDeepCopy(
					eqCurveParams
					.OfType<FirHighShelfEqParameters>()
					.FirstOrDefault());

			BellEqParams = new Dictionary<int, BellEqParametersSemiDeepCopy>();

			foreach (var bellEqParams in eqCurveParams.OfType<BellEqParameters>())
			{
				var beqCopy = new BellEqParametersSemiDeepCopy();
				beqCopy.SemiDeepCopy(bellEqParams, isOutput);
				// Dictionary.Add throws if two bell groups share an Index.
				BellEqParams.Add(bellEqParams.Index, beqCopy);
			}

			LowShelfEqParams = new Dictionary<int, LowShelfEqParametersSemiDeepCopy>();

			foreach (var lowShelfEqParams in eqCurveParams.OfType<LowShelfEqParameters>())
			{
				var loshCopy = new LowShelfEqParametersSemiDeepCopy();
				loshCopy.SemiDeepCopy(lowShelfEqParams, isOutput);
				LowShelfEqParams.Add(lowShelfEqParams.Index, loshCopy);
			}
		}

		public EqParametersSemiDeepCopy(EqParametersSemiDeepCopy item)
		{
			DeepClone(item);
		}

		/// <summary>
		/// The bell dictionary is rebuilt entry by entry with cloned values, while the low-shelf
		/// dictionary is cloned as a whole.
		/// </summary>
		private void DeepClone(EqParametersSemiDeepCopy item)
		{
			HighShelfEqParams = DeepClone(item.HighShelfEqParams);
			LowShelfEqParams = DeepClone(item.LowShelfEqParams);
			InputHighPassParams = DeepClone(item.InputHighPassParams);
			FirHighShelfEqParams = DeepClone(item.FirHighShelfEqParams);
			BellEqParams = new Dictionary<int, BellEqParametersSemiDeepCopy>();

			foreach (var kvp in item.BellEqParams)
			{
				BellEqParams.Add(kvp.Key, DeepClone(kvp.Value));
			}
		}

		/// <summary>
		/// Writes obj to memory, rewinds so reading starts at the first byte, then reads back a new
		/// object graph of type T.
		/// </summary>
		T DeepClone<T>(T obj)
		{
			using (var ms = new MemoryStream())
			{
				var serializer = new DataContractSerializer(typeof(T));
				serializer.WriteObject(ms, obj);
				ms.Position = 0;

				return (T)serializer.ReadObject(ms);
			}
		}


		public Dictionary<int, LowShelfEqParametersSemiDeepCopy> LowShelfEqParams { get; set; }

		public HighShelfEqParametersSemiDeepCopy HighShelfEqParams { get; set; }

		public InputHighPassEqParametersSemiDeepCopy InputHighPassParams { get; set; }

		public FirHighShelfEqParametersSemiDeepCopy FirHighShelfEqParams { get; set; }

		public Dictionary<int, BellEqParametersSemiDeepCopy> BellEqParams { get; set; }
	}
}
