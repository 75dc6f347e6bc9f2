/*
 * Removes from a string every character that .NET reports as invalid in file names or paths. It
 * uses one regex character class built once in the constructor. On Windows the invalid file-name
 * characters include the directory separators, so a full path loses them.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text.RegularExpressions;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IRemoveIllegalCharsFromFilePathProvider))]
    [PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class RemoveIllegalCharsFromFilePathProvider :  IRemoveIllegalCharsFromFilePathProvider
    {
        private  Regex _filter;

        public RemoveIllegalCharsFromFilePathProvider()
        {
            var all = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // Escaping the characters keeps characters that are special in regex syntax from
            // changing the pattern.
            _filter = new Regex($"[{Regex.Escape(all)}]");            
        }             
        
        public string Parse(string filepath)
        {
            // A null argument makes Regex.Replace throw ArgumentNullException.
            return _filter.Replace(filepath, "");
        }
    }
}
