/*
 * Strips from a string every character that is invalid either in a file name or in a path, using
 * one regular expression character class built once in the constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text.RegularExpressions;


namespace Daltetia.IO.Providers
{
	[Export(typeof(IRemoveIllegalCharsFromFilePathProvider))]
	[PartCreationPolicy(CreationPolicy.Any)]
	internal sealed class RemoveIllegalCharsFromFilePathProvider : IRemoveIllegalCharsFromFilePathProvider
	{

		#region Data Members
		private Regex _filter;
		#endregion

		#region Constructor
		public RemoveIllegalCharsFromFilePathProvider()
		{
			var invalids = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
			// Invalid file name characters include directory separators, so on Windows
			// "C:\dir\file.txt" becomes "Cdirfile.txt".
			_filter = new Regex(string.Format("[{0}]", Regex.Escape(invalids)));
		}
		#endregion

        #region IRemoveIllegalCharsFromFilePathProvider Members
        public string Parse(string filepath)
		{
			// A null argument makes Regex.Replace throw ArgumentNullException.
			var result = _filter.Replace(filepath, "");
			return result;
		}
        #endregion
    }
}
