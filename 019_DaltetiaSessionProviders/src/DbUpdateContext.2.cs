/*
 * Derives a session update context from AggregatedUpdateContextBase without adding any members.
 */
using Daltetia.Database;

namespace Daltetia.Session.Providers
{
    public class DbUpdateContext : AggregatedUpdateContextBase
    { }
}
