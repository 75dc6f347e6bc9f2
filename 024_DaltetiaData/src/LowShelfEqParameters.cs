/*
 * Ties the entity values of one low shelf filter to its index. Construction is internal, and the
 * index is serialised with the list held by the base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a Low Shelf filter based parameter values
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "Daltetia.Data")]
  public sealed class LowShelfEqParameters : EntityGroupBase
  {
    //---------------------------------------------------------------

    #region properties

    [DataMember]
    public int Index { get; internal set; }

    #endregion

    //---------------------------------------------------------------

    #region ctor

    internal LowShelfEqParameters(int index, List<EntityBase> values) : base(values)
    {
      // The base class holds the list by the time the index is set.
      Index = index;
    }

    #endregion
  }
}
