/*
 * Returns the given folder if it exists, otherwise the folder from the fallback delegate,
 * otherwise the user's Personal special folder.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;

namespace Daltetia.Device.Features.Module.Providers
{
    [Export]
    internal sealed class ResolveFolderProvider
    {
        public string Resolve(string folder, Func<string> getFallbackFolder)
        {
            if (!Directory.Exists(folder))
            {
                // The delegate runs only when the requested folder is missing.
                var imagesFolder = getFallbackFolder();
                if (!Directory.Exists(imagesFolder))
                {
                    // This last choice is returned without any existence check.
                    imagesFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                return imagesFolder;
            }
            return folder;
        }
    }
}
