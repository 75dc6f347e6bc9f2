using System;
using System.Collections.Generic;

namespace Daltetia.Data
{
  /// <summary>
  /// Used to categorise a set of <see cref="EntityBase"/>
  /// </summary>
  public sealed class EntityTypeCategory
  {
    //---------------------------------------------------------------

    #region members

    /// <summary>
    /// Holds the unique set of types that have been registered to a category
    /// </summary>
    private readonly HashSet<Type> _types;

    #endregion

    //---------------------------------------------------------------

    #region ctor

    /// <summary>
    /// Initialises the instance with a collection of types that will classify the category
    /// </summary>
    public EntityTypeCategory(IEnumerable<Type> types)
    {
      // A null argument is rejected here. An empty sequence gives a category that contains
      // nothing.
      if (types == null) throw new ArgumentNullException(nameof(types));
      // The types are copied, so later changes to the source do not affect the category, and
      // duplicates collapse. Membership is by exact runtime type, so subclasses of a registered
      // type are not members.
      _types = new HashSet<Type>(types);
    }

    #endregion

    //---------------------------------------------------------------

    #region readonly properties

    /// <summary>
    /// Gets the types that will classify the category
    /// </summary>
    public IReadOnlyCollection<Type> Types => _types;

    #endregion

    //---------------------------------------------------------------

    #region methods

    /// <summary>
    /// Tells whether the type of the given entity belongs to the category
    /// </summary>
    public bool Contains(EntityBase entity) => (entity != null && _types.Contains(entity.GetType()));

    /// <summary>
    /// Tells whether the given type belongs to the category
    /// </summary>
    public bool Contains(Type type) => (type != null && _types.Contains(type));

    #endregion
  }
}
