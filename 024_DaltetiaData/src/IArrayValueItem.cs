namespace Daltetia.Data
{
  /// <summary>
  /// Discriminated union describing an object containing a typed value
  /// </summary>
  public interface IArrayValueItem
  {
    /// <summary>
    /// Gets the array element value
    /// </summary>
    double Value { get; }

    /// <summary>
    /// Gets the array element index
    /// </summary>
    int Index { get; }
  }
}
