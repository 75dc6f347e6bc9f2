/*
 * Where a library comes from, user or OEM, with User as zero.
 */
namespace Daltetia.Host.Infrastructure.Serializeable
{
    public enum LibrarySource
    {
        User,
        Oem
    }
}
