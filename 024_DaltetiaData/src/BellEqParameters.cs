using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>A polymorphic bell eq parameter entry that represents a set of bell eq params sent via a single 'scalar' reportable value. </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class BellEqParameters : EntityGroupBase
    {
// ReSharper disable once InconsistentNaming
        /// <summary>
        /// The K-filter number that this parameter set represents
        /// </summary>
        [DataMember]
        public int Index { get; internal set; }

        /// <summary>
        /// The values list goes to EntityGroupBase unchanged. Index is the K-filter number, and its
        /// setter is internal, so only this assembly can assign it.
        /// </summary>
        internal BellEqParameters(int index, List<EntityBase> values) : base(values)
        {
            Index = index;
        }
    }
}
