namespace Daltetia.Database
{
    /// <summary>
    /// Records in a database's update log that a step was applied; a step already recorded is
    /// refused. Implemented by InsertStepAppliedRecordProvider.
    /// </summary>
    public interface IInsertStepAppliedRecordProvider
    {
        void Execute(LiteDB.ILiteDatabase database, ExportDatabaseUpdateStepAttribute step);
    }
}
