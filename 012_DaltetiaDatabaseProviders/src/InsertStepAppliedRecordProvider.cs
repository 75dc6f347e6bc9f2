/*
 * Records that a database update step was applied by inserting one log item into the update-log
 * collection, and refuses a step number that is already logged.
 */
using LiteDB;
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
            // First check if step is already in the collection.
            var collection = database
                .GetCollection<LiteDbUpdateLogItem>(Properties.Resources.LogCollectionName);

            // Any existing item with the same step number, whatever its Adaptation, blocks the
            // insert, so each step is logged at most once through this provider.
            var existing = collection.Find(i => i.Step == step.Step);

            if (existing.Any())
            {
                throw new InvalidOperationException(Properties.Resources.UpdateLogExMsg1);
            }
            var item = new LiteDbUpdateLogItem()
            {
                Adaptation = AdaptationAction.Apply,
                Step = step.Step,
                Description = step.Description,
                Notes = string.Empty,
                TimeStamp = DateTime.Now
            };
            collection.Insert(item);
        }
    }
}
