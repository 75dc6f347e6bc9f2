/*
 * Picks a file name that is not already taken by any file in a given list. Every invalid file name
 * character in the requested name is replaced. If the result is empty or whitespace, a name from
 * resources is used instead. The name is returned as is when no listed file matches it ignoring
 * case; otherwise numbered suffixes are tried from 1 upward.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Daltetia.Host.Infrastructure.Properties;
namespace Daltetia.Host.Infrastructure.Providers;

    [Export(typeof(FileNamingStrategyProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FileNamingStrategyProvider
    {
        public string NextName(List<FileInfo> prohibitedNames, string requiredName)
        {
            var legalRequiredName = ReplaceCharacters(requiredName, Path.GetInvalidFileNameChars());
            if (string.IsNullOrWhiteSpace(legalRequiredName)) legalRequiredName = Resource.FallbackFileNamingProviderRequiredName;
            var extension = Path.GetExtension(legalRequiredName);
            var justname = Path.GetFileNameWithoutExtension(legalRequiredName);
            if (!prohibitedNames.Any(i =>
                    String.Equals(i.Name, legalRequiredName, StringComparison.InvariantCultureIgnoreCase)))
                return legalRequiredName;
            {
                int suffix = 1;
                // For example, "log.txt" with log.txt and "log (1).txt" taken returns "log
                // (2).txt". The loop ends because the list is finite.
                while (true)
                {
                    var candidateName = String.Format("{0} ({1}){2}", justname, suffix++, extension);
                    if (!prohibitedNames.Any(i =>
                            String.Equals(i.Name, candidateName, StringComparison.InvariantCultureIgnoreCase)))
                        return candidateName;
                }
            }
        }


        /// <summary>
        /// Every character of text found in the set becomes the replacement, '¿' by default. For
        /// example, "a/b" becomes "a¿b" when '/' is in the set.
        /// </summary>
        internal string ReplaceCharacters(string text, char[] charactersToReplace, Char replacementCharacter = '¿')
        {
            var replacementSet = new HashSet<char>(charactersToReplace);
            return new string(text.Select(c => replacementSet.Contains(c) ? replacementCharacter : c).ToArray());
        }
    }
