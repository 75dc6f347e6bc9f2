using System;

namespace Daltetia.Data
{

  /// <summary>
  /// Implements the encoding for an GARSANIX type that represents volts
  /// (as an <see cref="short"/>) with 1/200 volt resolution
  /// </summary>
  public sealed class OutboundBindingVolts : OutboundBindingBase, IOutboundScalarBinding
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

    public void Parse(double value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<short> garsanixValue)
    {
      var eventArgs = new GarsanixScalarMessageEventArgs
      { ObjectNumber = objNo, MethodNumber = methodNo, TypeId = methodDataType, LayerNumber = layerNo };

      // The value is sent in steps of 1/200 volt, so 1.2345 V gives 246.9, which rounds to 247.
      var val = Math.Round(value*Consts.LogDbScalingVal);

      // Clamp before the cast, which keeps the result within about ±163.8 V.
      if (val > short.MaxValue)
      {
        val = short.MaxValue;
      }
      else if (val < short.MinValue)
      {
        val = short.MinValue;
      }

      eventArgs.Payload = (short)val;

      // garsanixValue must not be null. It runs before subscribers are notified.
      garsanixValue(eventArgs.Payload);

      _submitMessage?.Invoke(this, eventArgs);
    }
  }
}
