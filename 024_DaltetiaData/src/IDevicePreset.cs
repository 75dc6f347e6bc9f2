/*
 * One indexed preset holding its entity items and an untyped device reference.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
	public interface IDevicePreset
	{
		int Index { get; }
		IReadOnlyList<EntityBase> Items { get; }
      object Device { get; }
   }
}
