/*
 * Settable record of one publication: version string, date, preset count, 64-bit size and file
 * path.
 */
using System;

namespace Daltetia.ModuleConfig
{
    public interface IPublicationInfo
    {
        string Version { get; set; }
        DateTime Date { get; set; }
        int PresetCount { get; set; }
        long Size { get; set; }
        string FilePath { get; set; }
    }
}
