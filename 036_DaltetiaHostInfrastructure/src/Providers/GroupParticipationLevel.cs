/*
 * Enum of four group participation levels, with None as zero.
 */
namespace Daltetia.Host.Infrastructure.Providers
{
    public enum GroupParticipationLevel {
        None = 0,
        Full,
        Partial,
        Imobilized
    }
}
