/*
 * Declares an aggregated update context type that adds no members to its base class.
 */
namespace Daltetia.Session.Providers
{
    using Database;

    public class DbUpdateContext : AggregatedUpdateContextBase
    {
    }
}
