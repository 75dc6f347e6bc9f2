/*
 * Prism event whose payload is a single boolean value.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public class RelativeModeEnabled : PubSubEvent<bool>
    {
    }
}
