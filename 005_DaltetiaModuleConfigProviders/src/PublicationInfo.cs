/*
 * Serializable property bag implementing IPublicationInfo: version text, date, preset count, size
 * and file path. It contains no logic.
 */
using System;
using System.Diagnostics;

namespace Daltetia.ModuleConfig.Providers
{
    [Serializable]
    [DebuggerDisplay("Name: {Name, nq} {" + nameof(Date) + ",nq}")]
    public sealed class PublicationInfo : IPublicationInfo
    {
        public string Version
        {
            get; set;
        }

        public DateTime Date { get; set; }

        public int PresetCount { get; set; }

        public long Size { get; set; }

        public string FilePath { get; set; }
    }
}
