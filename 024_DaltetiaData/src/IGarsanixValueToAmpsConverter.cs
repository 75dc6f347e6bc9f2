/*
 * Converts a raw short device value into a current in amps.
 */
namespace Daltetia.Data
{
	public interface IGarsanixValueToAmpsConverter
	{
		double ToAmps(short value);
	}
}
