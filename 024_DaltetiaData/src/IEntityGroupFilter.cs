/*
 * Splits entities into named groups, returned as a string-keyed dictionary of entity sequences.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
	public interface IEntityGroupFilter
	{
		IDictionary<string, IEnumerable<EntityBase>> Parse(IEnumerable<EntityBase> values);
	}
}
