/*
 * A filter option made of its device-side integer value, a display name and the family it is
 * grouped under.
 */
namespace Daltetia.Data
{
	public enum SupportedFilterGroup
	{
		Bessel,
		Butterworth,
		LinkwitzRiley,
		Hardman,
		Miscellaneous
	}


	public interface ISupportedFilter
	{
		int DeviceValue { get; }
		string Name { get; }
		SupportedFilterGroup Group { get; }
	}

}
