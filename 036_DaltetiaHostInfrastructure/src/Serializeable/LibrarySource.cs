/*
 * Enum of library origins: User or Oem.
 */
namespace Daltetia.Host.Infrastructure.Serializeable
{
    public enum LibrarySource {
        User,
        Oem
    }
}
