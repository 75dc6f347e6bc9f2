using System.Runtime.Serialization;

namespace Daltetia.Data
{
  /// <summary>
  /// Implements how an GARSANIX blob type holding serial data is passed on
  /// when decoding an GARSANIX binary message
  /// </summary>
  public sealed class InboundBindingGarsanixToSerialData : InboundBindingBase, IInboundBlobBinding
  {
    #region methods

    /// <summary>
    /// For internal use
    /// </summary>
    [IgnoreDataMember]
    internal PassthruBinaryValueArrivedDelegate ReceiveConvertedValue { get; set; }

    public void Parse(GarsanixBinaryMessageEventArgs eventArgs)
    {
      // No decoding happens. The same payload array is passed as both arguments, and nothing runs
      // when no callback is assigned.
      this.ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload);
    }

    #endregion
  }
}
