/*
 * Divides a raw 16-bit device value by 200 to give the percent reading; 200 gives 1.0 and -400
 * gives -2.0.
 */
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
    [Export(typeof(IGarsanixValueToPercentageConverter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GarsanixValueToPercentConverter : IGarsanixValueToPercentageConverter
    {
        public double ToPercent(short value)
        {
            return value / 200.0d;
        }
    }
}
