namespace Daltetia.Data
{
  /// <summary>
  /// Discriminated union describing an object containing a typed index
  /// </summary>
  public interface IArrayMarkerItem
  {
    /// <summary>
    /// Gets the value of a typed D2U_4 index
    /// </summary>
    int Index { get; }
  }
}
