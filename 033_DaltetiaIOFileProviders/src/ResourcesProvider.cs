/*
 * Opens an embedded resource by short name, so "a.json" becomes
 * "Daltetia.IO.File.Providers.Resources.a.json". It returns null when no such resource exists.
 */
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.IO.File.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ResourcesProvider
    {
        public Stream Fetch(string resourceName)
        {
            string fullResourceName = "Daltetia.IO.File.Providers" + ".Resources." + resourceName;
            return GetType().Assembly.GetManifestResourceStream(fullResourceName);
        }
    }
}
