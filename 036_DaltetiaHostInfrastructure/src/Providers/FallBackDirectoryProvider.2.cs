/*
 * Resolves a usable directory from an ordered list of candidate folders, returning the first one
 * that exists at the moment of the call.
 */
namespace Daltetia.Host.Infrastructure.Providers {

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public sealed class FallBackDirectoryProvider {

        private readonly IReadOnlyList<DirectoryInfo> _list;

        internal FallBackDirectoryProvider(String[] folders) {
            

            var list = new List<DirectoryInfo>();

            // Distinct drops repeated paths, such as the Personal folder that the default
            // constructor lists twice, and blank entries are skipped. Order is kept, so earlier
            // folders take priority.
            foreach (var folder
                in folders
                    .Distinct()
                        .Where(i => !String.IsNullOrWhiteSpace(i))
                            ) {

                list.Add(new DirectoryInfo(folder));
            }

            if (!list.Any())
                throw new InvalidOperationException("there must be at least 1 fall back folder");

            _list = list.AsReadOnly();
        }


        public FallBackDirectoryProvider()
            : this(
                new[] {
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyComputer),
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Environment.GetLogicalDrives()
                            .First()
                }) { }

        public DirectoryInfo Directory {
            get {

                // Refresh is needed because DirectoryInfo caches Exists; without it, a folder
                // deleted or created after construction would report stale state. If no candidate
                // exists, First throws InvalidOperationException.
                var firstWins =
                    _list
                        .First(i => {
                            i.Refresh();
                            return i.Exists;
                        });

                // A fresh DirectoryInfo is returned, so callers never share or refresh the cached
                // list entries.
                return new DirectoryInfo(firstWins.FullName);
            }
        }


        public IEnumerable<DirectoryInfo> AllFallBackDirectories {
            get { return _list; }
        }
    }
}
