using System;

namespace Daltetia.Data
{
  /// <summary>
  /// Implements the encoding for an GARSANIX type that represents temperatures in Celsius degrees
  /// (as an <see cref="short"/>) with 1/200 degree resolution
  /// </summary>
  public sealed class OutboundBindingTempDegrees : OutboundBindingBase, IOutboundScalarBinding
  {
    /// <summary>
    /// Add and remove both lock PadLock. Subscribers need an IOutboundScalarBinding reference to
    /// attach.
    /// </summary>
    private event EventHandler<GarsanixScalarMessageEventArgs> _submitMessage;
    event EventHandler<GarsanixScalarMessageEventArgs> IOutboundScalarBinding.SubmitMessage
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

    public void Parse(double value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<short> garsanixValue)
    {
      var eventArgs = new GarsanixScalarMessageEventArgs
      { ObjectNumber = objNo, MethodNumber = methodNo, TypeId = methodDataType, LayerNumber = layerNo };

      // The value is sent in steps of 1/200 degree, so 25.3 becomes 5060. Midpoints round to even.
      var val = Math.Round(value * Consts.LogDbScalingVal);

      // Clamp before the cast, or large values would overflow. 200 degrees gives 40000, which is
      // sent as 32767.
      if (val > short.MaxValue)
      {
        val = short.MaxValue;
      }
      else if (val < short.MinValue)
      {
        val = short.MinValue;
      }

      eventArgs.Payload = (short)val;

      // garsanixValue must not be null. It runs before subscribers are told.
      garsanixValue(eventArgs.Payload);

      _submitMessage?.Invoke(this, eventArgs);
    }
  }
}
