/*
 * Defines an abstract entity group holding a list of entities, and seven sealed group types that
 * each add an integer Index. The base is a data contract whose KnownType attributes list every
 * subclass, so a serializer working through base-class references can restore the concrete types.
 * Constructors are internal, so only this assembly builds groups. Each subclass passes its list
 * straight to the base and only stores its own Index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Base type for all group types
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [KnownType(typeof (XOverLowPassEqParameters))]
    [KnownType(typeof (XOverHighPassEqParameters))]
    [KnownType(typeof (OutputFirEqParameters))]
    [KnownType(typeof (LowShelfEqParameters))]
    [KnownType(typeof (InputHighPassEqParameters))]
    [KnownType(typeof (HighShelfEqParameters))]
    [KnownType(typeof (FirHighShelfEqParameters))]
    [KnownType(typeof (BellEqParameters))]
    [KnownType(typeof(IReadOnlyList<EntityBase>))]
    [Serializable]
    public abstract class EntityGroupBase
    {
        /// <summary>
        /// This internal property is the serialized member; Values is only a read-only view over
        /// the same list, so serialization round-trips through here.
        /// </summary>
        [DataMember]
        internal List<EntityBase> _values { get; set; }

        /// <summary>
        /// Returns the stored list itself as IReadOnlyList, so later changes made inside the
        /// assembly show through, and a group built with null yields null.
        /// </summary>
        public IReadOnlyList<EntityBase> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Keeps the caller's list reference without copying it; no null check is made.
        /// </summary>
        internal EntityGroupBase(List<EntityBase> values)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Encapsulates the entities that comprise the high shelf fir equalizer
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class FirHighShelfEqParameters: EntityGroupBase
    {
        /// <summary>
        /// Serialized with the values; the setter is internal, so outside callers can read but
        /// never change it.
        /// </summary>
        [DataMember]
        public int Index { get; internal set; }

        /// <summary>
        /// Every group type below follows this pattern: the base stores the list, and the
        /// constructor then sets Index.
        /// </summary>
        internal FirHighShelfEqParameters(int index, List<EntityBase> values)
            : base(values)
        {
            Index = index;
        }
    }

    /// <summary>
    /// Encapsulates the entities that comprise a bi-quad high shelf equalizer
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class HighShelfEqParameters : EntityGroupBase
    {
        [DataMember]
        public int Index { get; internal set; }

        internal HighShelfEqParameters(int index, List<EntityBase> values)
            : base(values)
        {
            Index = index;
        }
    }

    /// <summary>
    /// Encapsulates the entities that comprise the input high pass eq
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class InputHighPassEqParameters : EntityGroupBase
    {
        [DataMember]
        public int Index { get; internal set; }

        internal InputHighPassEqParameters(int index, List<EntityBase> values)
            : base(values)
        {
            Index = index;
        }
    }

    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class LowShelfEqParameters : EntityGroupBase
    {
        [DataMember]
        public int Index { get; internal set; }

        internal LowShelfEqParameters(int index, List<EntityBase> values)
            : base(values)
        {
            Index = index;
        }
    }

    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class OutputFirEqParameters: EntityGroupBase
    {
        [DataMember]
        public int Index { get; internal set; }

        internal OutputFirEqParameters(int index, List<EntityBase> values)
            : base(values)
        {
            Index = index;
        }
    }

    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class XOverHighPassEqParameters : EntityGroupBase
    {
        [DataMember]
        public int Index { get; internal set; }

        internal XOverHighPassEqParameters(int index, List<EntityBase> values)
            : base(values)
        {
            Index = index;
        }
    }

    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class XOverLowPassEqParameters : EntityGroupBase
    {
        [DataMember]
        public int Index { get; internal set; }

        internal XOverLowPassEqParameters(int index, List<EntityBase> values)
            : base(values)
        {
            Index = index;
        }
    }
}
