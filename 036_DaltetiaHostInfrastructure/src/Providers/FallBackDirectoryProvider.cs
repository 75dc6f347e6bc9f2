/*
 * Keeps an ordered list of candidate folders and hands out the first one that exists at the moment
 * of asking, so callers have somewhere to fall back to when a preferred folder is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class FallBackDirectoryProvider
    {
        private readonly IReadOnlyList<DirectoryInfo> _list;

        internal FallBackDirectoryProvider(string[] folders)
        {
            var list = new List<DirectoryInfo>();
            // Duplicates and blank paths are dropped before the list is built, so the repeated
            // documents folder counts once, and order of first appearance decides priority.
            foreach(var folder in folders.Distinct().Where(i => !string.IsNullOrWhiteSpace(i)))
            {
                list.Add(new DirectoryInfo(folder));
            }

            if (!list.Any())
            {
                // This really won't happen as we have at least a logical drive
                throw new InvalidOperationException("there must be at least 1 fall back folder");
            }

            _list = list.AsReadOnly();
        }

        public FallBackDirectoryProvider()
            : this(new string[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Environment.GetFolderPath(Environment.SpecialFolder.MyComputer),
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Environment.GetLogicalDrives().First()
            })
        {
        }

        public DirectoryInfo Directory
        {
            get
            {
                // Refresh is needed because DirectoryInfo caches Exists. First throws
                // InvalidOperationException when no folder exists, and a fresh DirectoryInfo is
                // returned so callers never hold the list's own instance.
                var found = _list.First(i =>
                {
                    i.Refresh();
                    return i.Exists;
                });
                return new DirectoryInfo(found.FullName);
            }
        }

        public IEnumerable<DirectoryInfo> AllFallBackDirectories => _list;
    }
}
