/*
 * Converts a raw short reading to amps by dividing it by 200 as a double, so 300 gives 1.5 and
 * -200 gives -1.0.
 */
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
  [Export(typeof(IGarsanixValueToAmpsConverter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  sealed class GarsanixValueToAmpsConverter :
    IGarsanixValueToAmpsConverter
  {
    public double 
      ToAmps(short value)
    {
      var
        factor = value / 200d;
      return factor;
    }
  }
}
