/*
 * Groups the entity values of one FIR high shelf filter with its index. Only this assembly can
 * build one, and the index is serialised next to the base class list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Models a FIR High Shelf filter based parameter values
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "Daltetia.Data")]
  public sealed class FirHighShelfEqParameters : EntityGroupBase
  {
    //---------------------------------------------------------------

    #region properties

    [DataMember]
    public int Index { get; internal set; }

    #endregion

    //---------------------------------------------------------------

    #region ctor

    internal FirHighShelfEqParameters(int index, List<EntityBase> values) : base(values)
    {
      // The base constructor has already stored the list when the index is set.
      Index = index;
    }

    #endregion
  }
}
