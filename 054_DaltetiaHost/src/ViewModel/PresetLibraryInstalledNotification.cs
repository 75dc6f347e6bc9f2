/*
 * Holds details of a completed preset library installation: time, duration, title and root folder.
 * Title and RootFolder can be set only within this assembly.
 */
using System;
using System.IO;

using Daltetia.ModuleConfig;

namespace Daltetia.Host.ViewModel
{
    public sealed class PresetLibraryInstalledNotification
    {
        /// <summary>
        ///     Package zip file that was downloaded...
        /// </summary>
        public FileInfo SourceFileInfo { get; set; }

        public DateTime InstalledOn { get; set; }

        public string Duration { get; set; }

        public string Title { get; internal set; }

        public RootFolder RootFolder { get; internal set; }
    }
}
