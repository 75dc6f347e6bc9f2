/*
 * Wraps a byte array as a binary GARSANIX message. Parse fills in event data from the identifiers
 * and the array, passes the payload to the caller's callback, and then raises the submit event to
 * listeners who subscribed through the interface event under the base class lock.
 */
using System;

namespace Daltetia.Data
{
  /// <summary>
  /// Implements the encoding for an GARSANIX type that represents serial data
  /// (as a blob holding the byte array)
  /// </summary>
  public sealed class OutboundBindingGarsanixToSerialData : OutboundBindingBase, IOutboundBlobBinding
  {
    private event EventHandler<GarsanixBinaryMessageEventArgs> _submitMessage;
    event EventHandler<GarsanixBinaryMessageEventArgs> IOutboundBlobBinding.SubmitMessage
    {
      add
      {
        lock(PadLock)
        {
          _submitMessage += value;
        }
      }

      remove
      {
        lock(PadLock)
        {
          _submitMessage -= value;
        }
      }
    }

    public void Parse(byte[] value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<byte[]> garsanixValue)
    {
      // The payload is the caller's array itself. Reading its length means a null value throws
      // here, before the callback or the event runs.
      var eventArgs = new GarsanixBinaryMessageEventArgs
      {
          ObjectNumber = objNo, MethodNumber = methodNo, TypeId = methodDataType,
          Payload = value, LayerNumber = layerNo, NumBytes = (short)value.Length
      };

      garsanixValue(eventArgs.Payload);

      _submitMessage?.Invoke(this, eventArgs);
    }
  }
}
