/*
 * Builds routing keys from the object and method number alone, so an entity and a binary or scalar
 * message with the same pair map to one key whatever their layer. For example, object 12, method 3
 * gives "12_3".
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
  [Export("layer.zero.key.formatter", typeof(IRoutingKeyFormatter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public sealed class LayerZeroRoutingKeyFormatter : IRoutingKeyFormatter
  {
    public string Format(EntityBase entity)
    {
      return String.Format("{0}_{1}", entity.ObjectNumber, entity.MethodNumber);
    }

    public string Format(GarsanixBinaryMessageEventArgs message)
    {
      return String.Format("{0}_{1}", message.ObjectNumber, message.MethodNumber);
    }

    public string Format(GarsanixScalarMessageEventArgs message)
    {
      return String.Format("{0}_{1}", message.ObjectNumber, message.MethodNumber);
    }
  }
}
