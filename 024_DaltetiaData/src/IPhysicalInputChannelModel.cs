/*
 * One physical input channel, holding its number, entity values and an untyped device reference.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
	public interface IPhysicalInputChannelModel
	{
		int ChannelNo { get; }
		IReadOnlyList<EntityBase> Values { get; }
		object Device { get; }
	}
}
