namespace Daltetia.Data
{
	/// <summary>
	/// GarsanixMin and GarsanixMax set the raw range that Convert scales across.
	/// </summary>
	public interface IGarsanixValueToDoubleConverter
	{
		int GarsanixMin { get; set; }
		int GarsanixMax { get; set; }
		double Convert(short value);
	}
}
