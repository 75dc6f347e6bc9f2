/*
 * Plain serializable data carrier for a publication's version, date, preset count, size and file
 * path, exposed as IPublicationInfo.
 */
using System;
using System.Diagnostics;
using Daltetia.Data.Presets;

namespace Daltetia.ModuleConfig.Providers
{
	[Serializable]
    [DebuggerDisplay("Name: {Name, nq} {Date,nq}")]
    public sealed class PublicationInfo : IPublicationInfo
	{
		public String Version { get; set; }

		public DateTime Date { get; set; }

		public Int32 PresetCount { get; set; }

		public Int64 Size { get; set; }

		public String FilePath { get; set; }
	}
}
