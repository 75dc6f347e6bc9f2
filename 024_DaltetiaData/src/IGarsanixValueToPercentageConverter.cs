/*
 * Converts a raw short device value into a percentage.
 */
namespace Daltetia.Data
{
	public interface IGarsanixValueToPercentageConverter
	{
		double ToPercent(short value);
	}
}
