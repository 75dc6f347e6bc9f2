/*
 * Returns the files directly inside a directory, leaving out subdirectories, minus any file whose
 * name matches one of the exclusion patterns. Matches are first gathered pattern by pattern, then
 * removed from the full listing by comparing names case-insensitively. Example: the pattern
 * "*.log" over a.log and b.db leaves only b.db, and an empty pattern list returns every file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class FetchRepositoryFileInfosProvider
    {
        public IReadOnlyList<FileInfo> Fetch(DirectoryInfo directory, IEnumerable<string> exclusionPatterns)
        {
            List<FileInfo> localWorkingSet = new List<FileInfo>();

            //Get All Files That Must not be parsed
            foreach (var item in exclusionPatterns)
            {
                localWorkingSet.AddRange(directory.EnumerateFiles(item, SearchOption.TopDirectoryOnly));
            }

            //Only the top directory is searched
            //Compare File Names and Exclude the matching files
            FileNameComparer comparer = new FileNameComparer();
            var intelligentDirectories = directory.EnumerateFiles("*", SearchOption.TopDirectoryOnly).Except(localWorkingSet, comparer).ToList();

            //残りのファイルインフォを返します
            return intelligentDirectories.AsReadOnly();
        }

        /// <summary>
        /// Compares FileInfo objects by Name alone, so the same file matched by two patterns still
        /// counts as one.
        /// </summary>
        private class FileNameComparer : IEqualityComparer<FileInfo>
        {
            public bool Equals(FileInfo x, FileInfo y)
            {
                return x.Name.Equals(y.Name, System.StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(FileInfo obj)
            {
                return obj.Name.GetHashCode();
            }
        }
    }
}
