using System.Runtime.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Implements how an GARSANIX blob type holding serial routing data is passed on
  /// when decoding an GARSANIX binary message
  /// </summary>
  public sealed class InboundBindingGarsanixToSerialRouting : InboundBindingBase, IInboundBlobBinding
  {
    #region methods

    /// <summary>
    /// For internal use
    /// </summary>
    [IgnoreDataMember]
    internal PassthruBinaryValueArrivedDelegate ReceiveConvertedValue { get; set; }

    public void Parse(GarsanixBinaryMessageEventArgs eventArgs)
    {
      // The payload is passed unchanged as both arguments. eventArgs must not be null, and nothing
      // runs without a callback.
      this.ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload);
    }

    #endregion
  }
}
