/*
 * Kinds of archive content; Unknown is zero, the default for an unset value.
 */
namespace Daltetia.IO
{
    public enum ArchiveContentType
    {
        Unknown=0,
        DeviceClone=1,
        DeviceFactorySettings=2,
        DeviceSettings=3,
        Diagnostics=4
    }
}
