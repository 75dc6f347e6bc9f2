/*
 * Typed collection of curve color entries, the form the curve appearance setting holds.
 */
using System.Collections.ObjectModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public sealed class CurveColorConfigCollection : Collection<CurveColorConfiguration>
    {
    }
}
