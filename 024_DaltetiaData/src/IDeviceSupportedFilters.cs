/*
 * Lists the input high-pass and crossover high- and low-pass filters available for one model and
 * interface pair.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
	public interface IDeviceSupportedFilters
	{
		int ModelNumber { get; }
		int InterfaceNumber { get; }
		IReadOnlyList<ISupportedFilter> InputHighPass { get; }
		IReadOnlyList<ISupportedFilter> XOverHighPass { get; }
		IReadOnlyList<ISupportedFilter> XOverLowPass { get; }
	}
}
