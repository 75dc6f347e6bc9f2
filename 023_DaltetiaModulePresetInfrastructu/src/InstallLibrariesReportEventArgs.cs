using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daltetia.ModulePreset.Infrastructure
{
    /// <summary>
    /// Report of a library installation batch: the files still queued when it ended, those
    /// installed and those that failed. The lists are copied, so later changes by the task do not
    /// show here.
    /// </summary>
    public sealed class InstallLibrariesReportEventArgs : EventArgs
    {
        public InstallLibrariesReportEventArgs(
            IEnumerable<FileInfo> remainingItems,
            IEnumerable<FileInfo> installedItems,
            IEnumerable<FileInfo> unsuccessfulItems)
        {
            RemainingItems = (remainingItems ?? Enumerable.Empty<FileInfo>()).ToList().AsReadOnly();
            InstalledItems = (installedItems ?? Enumerable.Empty<FileInfo>()).ToList().AsReadOnly();
            UnsuccessfulItems = (unsuccessfulItems ?? Enumerable.Empty<FileInfo>()).ToList().AsReadOnly();
        }

        public IReadOnlyList<FileInfo> RemainingItems { get; }
        public IReadOnlyList<FileInfo> InstalledItems { get; }
        public IReadOnlyList<FileInfo> UnsuccessfulItems { get; }
    }
}
