/*
 * One step of a quantised sequence, holding an integer index and a raw short value.
 */
namespace Daltetia.Data
{
	public interface IQuantisedItem
	{
		int Index { get; }
		short GarsanixValue { get; }
	}
}
