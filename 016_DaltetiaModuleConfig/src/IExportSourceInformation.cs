/*
 * Describes where an export came from: the source library's Guid, the machine's name, platform, OS
 * version string and bitness, and a timestamp.
 */
namespace Daltetia.ModuleConfig
{
    public interface IExportSourceInformation
    {
        System.Guid SourceLibraryId { get; }
        string MachineName { get; }
        string Name { get; }
        System.PlatformID Platform { get; }
        string VersionString { get; }
        bool Is64BitOperatingSystem { get; }
        System.DateTime TimeStamp { get; }
    }
}
