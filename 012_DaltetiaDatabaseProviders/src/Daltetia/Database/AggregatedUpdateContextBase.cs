namespace Daltetia.Database
{
    /// <summary>
    /// State handed from one start-up update step to the next; the first step creates it.
    /// </summary>
    public abstract class AggregatedUpdateContextBase
    {
    }
}
