/*
 * Opens an embedded resource by name from the assembly that defines the concrete subclass.
 */
using System.IO;

namespace Daltetia.Tune.Charting.Providers
{
    public abstract class EqCurvesBrushFactoryBase
    {
        protected Stream Fetch(string resourceName)
        {
            const string basePath     = @"Daltetia.Tune.Charting.Resources.";
            var resourcePath = $"{basePath}{resourceName}";
            // Returns null when no resource has that name; the caller owns the stream and must
            // dispose it.
            var stream       = GetType().Assembly.GetManifestResourceStream(resourcePath);
            return stream;
        }
    }
}
