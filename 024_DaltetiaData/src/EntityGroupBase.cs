/*
 * Base for the filter parameter groups listed as known types, each of which hands its list of
 * entity values to the internal constructor. The list is the only data contract member here, and
 * Values returns that same list typed as read-only, so changes made through the list show up in
 * Values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a collection of filter based parameter values
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "Daltetia.Data")]
  [KnownType(typeof(XOverLowPassEqParameters))]
  [KnownType(typeof(XOverHighPassEqParameters))]
  [KnownType(typeof(OutputFirEqParameters))]
  [KnownType(typeof(LowShelfEqParameters))]
  [KnownType(typeof(InputHighPassEqParameters))]
  [KnownType(typeof(HighShelfEqParameters))]
  [KnownType(typeof(FirHighShelfEqParameters))]
  [KnownType(typeof(BellEqParameters))]
  [KnownType(typeof(IReadOnlyList<EntityBase>))]
  public abstract class EntityGroupBase
  {
    //---------------------------------------------------------------

    #region properties

    [DataMember]
    internal List<EntityBase> _values { get; set; }

    /// <summary>
    /// Gets the cache of values
    /// </summary>
    public IReadOnlyList<EntityBase> Values => _values;

    #endregion

    //---------------------------------------------------------------

    #region ctor

    internal EntityGroupBase(List<EntityBase> values)
    {
      // Stores the reference as given, so a null list leaves Values null.
      _values = values;
    }

    #endregion
  }
}
