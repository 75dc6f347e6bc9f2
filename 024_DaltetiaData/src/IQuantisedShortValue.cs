/*
 * A short value tagged with its integer index.
 */
namespace Daltetia.Data
{
	public interface IQuantisedShortValue
	{
		int Index { get; }
		short Value { get; }
	}
}
