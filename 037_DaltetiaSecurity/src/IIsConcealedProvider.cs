namespace Daltetia.Security
{
  /// <summary>
  /// Exposes whether an entity with the given hide level and OEM id is concealed.
  /// </summary>
  public interface IIsConcealedProvider
  {
    /// <summary>
    /// Takes only the entity side; the user's level and OEM id are not parameters.
    /// </summary>
    bool IsConcealed(int entityHideLevel, string oemId);
  }
}
