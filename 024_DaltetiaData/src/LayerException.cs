using System;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Thrown should an entity cache quantised sequence fail to find a requested
  /// quantised layer sequence.
  /// </summary>
  [Serializable]
  public sealed class LayerException : Exception
  {
    /// <summary>
    /// Gets/Sets the layer identifier
    /// </summary>
    public int LayerNumber { get; set; }

    /// <summary>
    /// Gets/Sets the interface identifier
    /// </summary>
    public int InterfaceNumber { get; set; }

    /// <summary>
    /// Gets/Sets the channel identifier
    /// </summary>
    public int ChannelNumber { get; set; }

    /// <summary>
    /// Gets/Sets the model identifier
    /// </summary>
    public int ModelNumber { get; set; }

    /// <summary>
    /// Initialisese a new instance with an error message
    /// </summary>
    public LayerException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initialisese a new instance with an error message and an inner exception
    /// </summary>
    public LayerException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Initialisese a new instance
    /// </summary>
    public LayerException()
    {
    }

    /// <summary>
    /// Initialisese a new instance with an error message, layer details and an inner exception
    /// </summary>
    /// <param name="message"></param>
    /// <param name="layer">Quantised allineate layer information</param>
    /// <param name="innerException"></param>
    public LayerException(string message, ILayerModelLayout layer, Exception innerException) : base(message, innerException)
    {
      // layer must not be null. All four numbers are copied now, so later changes to layer are not
      // seen.
      LayerNumber = layer.LayerNumber;
      InterfaceNumber = layer.InterfaceNumber;
      ChannelNumber = layer.ChannelNumber;
      ModelNumber = layer.ModelNumber;
    }

    /// <summary>
    /// Initialisese a new instance with an error message and layer details
    /// </summary>
    /// <param name="message"></param>
    /// <param name="layer">Quantised allineate layer information</param>
    public LayerException(string message, ILayerModelLayout layer) : base(message)
    {
      // layer must not be null here as well.
      LayerNumber = layer.LayerNumber;
      InterfaceNumber = layer.InterfaceNumber;
      ChannelNumber = layer.ChannelNumber;
      ModelNumber = layer.ModelNumber;
    }

    private LayerException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {
      LayerNumber = serializationInfo.GetInt32("LayerNo");
      ModelNumber = serializationInfo.GetInt32(nameof(ModelNumber));
      InterfaceNumber = serializationInfo.GetInt32(nameof(InterfaceNumber));
      ChannelNumber = serializationInfo.GetInt32(nameof(ChannelNumber));
    }

    /// <summary>
    /// Overriden
    /// </summary>
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Checked first, so a null info throws before any value is added.
      if (info == null)
      {
        throw new ArgumentNullException(nameof(info));
      }

      // The layer number is stored under "LayerNo", not its property name. Anything reading the
      // data must use that key.
      info.AddValue("LayerNo", LayerNumber);
      info.AddValue(nameof(ModelNumber), ModelNumber);
      info.AddValue(nameof(InterfaceNumber), InterfaceNumber);
      info.AddValue(nameof(ChannelNumber), ChannelNumber);
      // The base call adds the message, inner exception and the other standard Exception data.
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Fails to find layer details
    /// </summary>
    public override string ToString()
    {
      // Appends the four numbers to the standard text, e.g. ", ModelNumber: 3, InterfaceNumber: 1,
      // LayerNumber: 2, ChannelNumber: 0".
      return $"{base.ToString()}, {nameof(ModelNumber)}: {ModelNumber}, {nameof(InterfaceNumber)}: {InterfaceNumber}, {nameof(LayerNumber)}: {LayerNumber}, {nameof(ChannelNumber)}: {ChannelNumber}";
    }
  }
}
