/*
 * Payload-free Prism event; publishing it just notifies its subscribers through the aggregator.
 */
using Prism.Events;

namespace Daltetia.Host.Events
{
    sealed class InstallPreviousEvent : PubSubEvent { }
}
