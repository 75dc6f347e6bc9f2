namespace Daltetia.Data
{
  /// <summary>
  /// Scaling constants used when converting values to and from GARSANIX values
  /// </summary>
  public sealed class Consts
  {
    public const double LogDbScalingVal = 200.0;
    /// <summary>
    /// This is twenty times LogDbScalingVal, so one unit gives 4000 steps.
    /// </summary>
    public const double LogDbScalingVal20 = 4000.0;
    public const double MinLogVal = 6.4e-09;
  }
}
