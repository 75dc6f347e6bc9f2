/*
 * Exposes a range of doubles as read-only Upper and Lower values.
 */
namespace Daltetia.ModuleConfig
{
    public interface IAgnosticRangeDouble
    {
        double Upper { get; }

        double Lower { get; }
    }
}
