/*
 * A double value tagged with its integer index in a quantised sequence.
 */
namespace Daltetia.Data
{
	public interface IQuantisedDoubleValue
	{
		int Index { get; }
		double Value { get; }
	}
}
