using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Describes a logical entity in an output DSP (placeholder for attributes/values etc)
  /// </summary>
  [Serializable]
  [DataContract(Name = "entity", Namespace = "Daltetia.Data")]
  public abstract class EntityBase : INotifyPropertyChanged
  {
    //---------------------------------------------------------------

    #region static

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// When called from a setter with no argument, CallerMemberName fills in the setter's property
    /// name.
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string strPropertyName = "")
    {
      // Nothing is raised when no handler is attached.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
    }

    #endregion

    //---------------------------------------------------------------

    #region properties

    [DataMember(Name = "inbind")]
    public abstract InboundBindingBase InboundBinding { get; set; }

    /// <summary>
    /// Each data member uses a short fixed name, and renaming one breaks data saved under the old
    /// name. The GARSANIX values, quantised values, constraints, channel and device are not serialised
    /// and come back empty.
    /// </summary>
    [DataMember(Name = "outbind")]
    public abstract OutboundBindingBase OutboundBinding { get; set; }

    /// <summary>
    /// Gets/Sets the GARSANIX object identifer
    /// </summary>
    [DataMember(Name = "objno")]
    public uint ObjectNumber { get; internal set; }

    /// <summary>
    /// Gets/Sets the GARSANIX method identifier
    /// </summary>
    [DataMember(Name = "methno")]
    public uint MethodNumber { get; internal set; }

    /// <summary>
    /// Gets/Sets the GARSANIX data type
    /// </summary>
    [DataMember(Name = "datatype")]
    public uint MethodDataType { get; internal set; }

    /// <summary>
    /// Gets/Sets the logical GARSANIX layer number
    /// </summary>
    [DataMember(Name = "layer")]
    public ushort LayerNumber { get; internal set; }

    /// <summary>
    /// Gets/Sets the quantised sequence key
    /// </summary>
    [DataMember(Name = "qkey")]
    public int QuantisedSequenceKey { get; internal set; }

    /// <summary>
    /// Gets/Sets the GARSANIX value
    /// </summary>
    [IgnoreDataMember]
    public short GarsanixScalarValue { get; protected set; }

    /// <summary>
    /// Gets/Sets the GARSANIX value
    /// </summary>
    [IgnoreDataMember]
    public byte[] GarsanixBinaryValue { get; protected set; }

    /// <summary>
    /// Gets/Sets a set of quantisable items
    /// </summary>
    [IgnoreDataMember]
    public IReadOnlyList<IQuantisedItem> QuantisedValues { get; set; }

    /// <summary>
    /// Gets/Sets the index number of an indexable item
    /// </summary>
    [DataMember(Name = "idx")]
    public int Index { get; internal set; }

    /// <summary>
    /// Gets/Sets any constraints the entity has
    /// </summary>
    [IgnoreDataMember]
    public object Contraints { get; set; }

    /// <summary>
    /// Gets/Sets the channel the entity belongs to
    /// </summary>
    [IgnoreDataMember]
    [XmlIgnore]
    public object Channel { get; internal set; }

    /// <summary>
    /// Gets/Sets the device the entity belongs to
    /// </summary>
    [IgnoreDataMember]
    [XmlIgnore]
    public object Device { get; internal set; }

    #endregion
  }
}
