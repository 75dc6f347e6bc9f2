using System.ComponentModel;

namespace Daltetia.Data
{
  /// <summary>
  /// Tells how a quantised value is chosen for a search value
  /// </summary>
  public enum FindNearestQuantisedValuePolicy
  {
    /// <summary>
    /// The numbers are explicit, so reordering members does not change their values.
    /// </summary>
    [Description("Find first quantized value greater than the search value")]
    EqualOrJustAbove = 0,

    [Description("Find first quantized value less than the search value")]
    EqualOrJustBelow = 1,

    [Description("Find quantized closest to the search value")]
    EqualOrClosest = 2,
  }
}
