/*
 * Writes an entry to the LiteDB update log marking an upgrade step as processed, and refuses to
 * log the same step number twice.
 */
using LiteDB;
using Daltetia.Database.Providers.Properties;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Database.Providers
{
    [Export(typeof(IInsertStepAppliedRecordProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InsertStepAppliedRecordProvider : IInsertStepAppliedRecordProvider
    {

        public void Execute(ILiteDatabase database, ExportDatabaseUpdateStepAttribute step)
        {
            ILiteCollection<LiteDbUpdateLogItem> col = database.GetCollection<LiteDbUpdateLogItem>(
                Resources.LogCollectionName, BsonAutoId.ObjectId);

            // Any existing entry with this step number means the step was already logged, so an
            // exception is thrown instead of inserting a duplicate.
            var exists = col.Find(i => i.Step == step.Step);
            if (exists.Any())
            {
                throw new InvalidOperationException(
                    Resources.UpdateLogExMsg1);
            }

            // Id is left unset so the collection's ObjectId auto-id fills it on insert.
            LiteDbUpdateLogItem upLogItem = new LiteDbUpdateLogItem
            {
                Adaptation = AdaptationAction.UpdateStepProcessed,
                Step = step.Step,
                Description = step.Description,
                Notes = string.Empty,
                TimeStamp = DateTime.Now
            };
            col.Insert(upLogItem);
        }
    }
}
