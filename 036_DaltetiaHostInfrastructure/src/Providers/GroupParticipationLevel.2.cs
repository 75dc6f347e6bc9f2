/*
 * Four group participation levels, with None as the zero value.
 */
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    public enum GroupParticipationLevel { None, Full, Partial, Imobilized }
}
