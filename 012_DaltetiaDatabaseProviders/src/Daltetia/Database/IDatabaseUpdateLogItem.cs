namespace Daltetia.Database
{
    /// <summary>
    /// An entry of the update log kept in a database (LiteDbUpdateLogItem).
    /// </summary>
    public interface IDatabaseUpdateLogItem
    {
    }
}
