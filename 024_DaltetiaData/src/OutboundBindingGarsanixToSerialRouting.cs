/*
 * Builds binary GARSANIX messages for routing data from byte arrays. Subscribers attach through
 * the explicit interface event, guarded by the shared lock, and Parse reports the payload to its
 * callback before raising that event.
 */
using System;

namespace Daltetia.Data
{
  /// <summary>
  /// Implements the encoding for an GARSANIX type that represents serial data
  /// (as a blob holding the byte array)
  /// </summary>
  public sealed class OutboundBindingGarsanixToSerialRouting : OutboundBindingBase, IOutboundBlobBinding
  {
    private event EventHandler<GarsanixBinaryMessageEventArgs> _submitMessage;
    event EventHandler<GarsanixBinaryMessageEventArgs> IOutboundBlobBinding.SubmitMessage
    {
      add
      {
        lock (PadLock)
        {
          _submitMessage += value;
        }
      }

      remove
      {
        lock (PadLock)
        {
          _submitMessage -= value;
        }
      }
    }

    public void Parse(byte[] value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<byte[]> garsanixValue)
    {
      // The event data keeps a reference to the caller's array, so later changes to that array
      // show in the message. A null array throws when its length is read.
      var eventArgs = new GarsanixBinaryMessageEventArgs
      { ObjectNumber = objNo, MethodNumber = methodNo, TypeId = methodDataType, Payload = value, LayerNumber = layerNo, NumBytes = (short)value.Length };

      garsanixValue(eventArgs.Payload);

      _submitMessage?.Invoke(this, eventArgs);
    }
  }
}
