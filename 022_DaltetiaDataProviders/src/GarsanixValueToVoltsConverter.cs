/*
 * Divides a raw 16-bit device value by 200 to give volts; 300 gives 1.5 and -100 gives -0.5.
 */
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
    [Export(typeof(IGarsanixValueToVoltsConverter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GarsanixValueToVoltsConverter : IGarsanixValueToVoltsConverter
    {
        public double ToVolts(short value)
        {
            return value / 200.0d;
        }
    }
}
