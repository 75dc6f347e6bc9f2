namespace Daltetia.Database
{
    /// <summary>
    /// One start-up database update step, exported with
    /// <see cref="ExportDatabaseUpdateStepAttribute"/>. Execute gets the context the previous step
    /// returned (null for the first step); Rollback undoes what Execute did on the same instance.
    /// </summary>
    public interface IDatabaseUpdateStepProvider
    {
        AggregatedUpdateContextBase Execute(AggregatedUpdateContextBase context);

        AggregatedUpdateContextBase Rollback(AggregatedUpdateContextBase context);
    }
}
