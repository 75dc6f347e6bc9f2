using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

using static Daltetia.Host.Infrastructure.Properties.Resource;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// When invoked, provides the first alternate name for requested filename.
    /// </summary>
    [Export(typeof(FileNamingStrategyProvider)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FileNamingStrategyProvider
    {
        #region Methods

        /// <summary>
        /// Returns a suggested name for the current filename.
        /// </summary>
        /// <param name="prohibitedNames">
        /// List of existing filenames in directory.
        /// </param>
        /// <param name="requiredName">
        /// Name to apply.
        /// </param>
        /// <returns>
        /// Suggested name to apply.
        /// </returns>
        /// <remarks>
        /// Increments a subsequent indexer until a unique filename is obtained.
        /// </remarks>
        public string NextName(List<FileInfo> prohibitedNames, string requiredName)
        {
            // Path.GetInvalidFileNameChars also holds the path separators, so a requested name can
            // never point into another directory.
            char[] illegalCharacters = Path.GetInvalidFileNameChars();

            string legalRequiredName = ReplaceCharacters(requiredName, illegalCharacters);
            // A name that is empty or only whitespace gets the resource fallback name before any
            // collision check.
            if (string.IsNullOrWhiteSpace(legalRequiredName))
            {
                legalRequiredName = FallbackFileNamingProviderRequiredName;
            }
            // The extension and label come from the cleaned name, so "report.csv" with
            // "report.csv" taken gives "report (1).csv".
            string extension = Path.GetExtension(legalRequiredName);
            string partialLabel = Path.GetFileNameWithoutExtension(legalRequiredName);

            // Matching ignores case, so "Data.csv" collides with an existing "data.csv".
            if (prohibitedNames.Any(i => string.Equals(i.Name, legalRequiredName, StringComparison.InvariantCultureIgnoreCase)))
            {
                // The loop ends only at the first unused index; with "a.txt" and "a (1).txt"
                // taken, "a (2).txt" is returned.
                for (int counter = 1; ;)
                {
                    string candidateName = $"{partialLabel} ({counter++}){extension}";
                    if (prohibitedNames.Any(i => string.Equals(i.Name, candidateName, StringComparison.InvariantCultureIgnoreCase)))
                        continue;
                    return candidateName;
                }
            }

            return legalRequiredName;
        }

        /// <summary>
        /// Returns <paramref name="v"/> with any invalid character replaced by a <paramref name="replacementCharacter"/>.
        /// </summary>
        /// <param name="v">
        /// Filename.
        /// </param>
        /// <param name="i">
        /// Invalid characters.
        /// </param>
        /// <returns>
        /// Valid filename having removed invalid characters.
        /// </returns>
        internal string ReplaceCharacters(string v, char[] i, char replacementCharacter = '¿')
        {
            var replacementSet = new HashSet<char>(i);
            // The result keeps the input length, as each character maps to exactly one character.
            return new string(v.Select((c) => replacementSet.Contains(c) ? replacementCharacter : c).ToArray());
        }
        #endregion
    }
}
