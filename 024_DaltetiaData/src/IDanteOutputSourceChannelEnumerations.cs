/*
 * Pairs one channel number with the key-value source enumeration items available to it.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
	public interface IDanteOutputSourceChannelEnumerations
	{
		int ChannelNumber { get; }
		IEnumerable<IDanteOutputSourceEnumItem> SourceEnums { get; }
	}
}
