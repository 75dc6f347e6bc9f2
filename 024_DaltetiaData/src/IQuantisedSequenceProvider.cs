/*
 * Looks up quantised item lists by entity, entity type or integer key. TryFetch reports a missing
 * key through its bool result instead of returning a list.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Data
{
	public interface IQuantisedSequenceProvider
	{
		IReadOnlyList<IQuantisedItem> Fetch(EntityBase entity);
		IReadOnlyList<IQuantisedItem> Fetch(Type type);
		IReadOnlyList<IQuantisedItem> Fetch(int key);
		bool TryFetch(int key, out IReadOnlyList<IQuantisedItem> res);
	}
}
