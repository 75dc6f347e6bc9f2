/*
 * Converts a raw short device value into a voltage in volts.
 */
namespace Daltetia.Data
{
	public interface IGarsanixValueToVoltsConverter
	{
		double ToVolts(short value);
	}
}
