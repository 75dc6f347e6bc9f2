/*
 * Builds routing keys from the object, method and layer number, so entities and messages match
 * only on the same layer. For example, object 12, method 3, layer 2 gives "12_3_2". All three
 * overloads use the same format, which keeps entity keys and message keys comparable.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
  [Export("layered.key.formatter", typeof(IRoutingKeyFormatter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class LayeredRoutingKeyFormatter : IRoutingKeyFormatter
  {
    public string Format(EntityBase entity)
    {
      return String.Format("{0}_{1}_{2}", entity.ObjectNumber, entity.MethodNumber, entity.LayerNumber);
    }

    public string Format(GarsanixBinaryMessageEventArgs message)
    {
      return String.Format("{0}_{1}_{2}", message.ObjectNumber, message.MethodNumber, message.LayerNumber);
    }

    public string Format(GarsanixScalarMessageEventArgs message)
    {
      return String.Format("{0}_{1}_{2}", message.ObjectNumber, message.MethodNumber, message.LayerNumber);
    }
  }
}
