using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Daltetia.Database;

namespace Daltetia.Host
{
    /// <summary>
    /// Runs the start-up database update steps (the IDatabaseUpdateStepProvider exports) in Step
    /// order, handing each the context the step before returned (null to the first), and records
    /// each step in the update log so that it runs once per machine: a step the log already holds
    /// is skipped. The steps of one run are recorded together; when a step throws
    /// UpdateStepException the steps run so far, the failing one included, are rolled back in
    /// reverse order, nothing is recorded and Execute returns false. With no step to run there is
    /// nothing to upgrade and it returns true.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ApplyDatabaseUpdates
    {
        private readonly string _updateLogPath;

        public ApplyDatabaseUpdates()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "System Engineer", "updates.db"))
        {
        }

        internal ApplyDatabaseUpdates(string updateLogPath)
        {
            _updateLogPath = updateLogPath;
        }

        public bool Execute(CompositionContainer container)
        {
            var steps = container.GetExports<IDatabaseUpdateStepProvider, IDictionary<string, object>>()
                .Select(e => new
                {
                    Provider = e,
                    Step = new ExportDatabaseUpdateStepAttribute(
                        (int)e.Metadata[nameof(ExportDatabaseUpdateStepAttribute.Step)],
                        (TargetRepository)e.Metadata[nameof(ExportDatabaseUpdateStepAttribute.TargetRepository)],
                        (string)e.Metadata[nameof(ExportDatabaseUpdateStepAttribute.Description)])
                })
                .OrderBy(s => s.Step.Step)
                .ToList();
            if (!steps.Any())
            {
                return true;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_updateLogPath));
            var recorder = container.GetExportedValue<IInsertStepAppliedRecordProvider>();
            using (var updateLog = container.GetExportedValue<ISecureLiteDatabaseProvider>().OpenCreate(_updateLogPath))
            {
                updateLog.BeginTrans();
                var applied = new Stack<IDatabaseUpdateStepProvider>();
                AggregatedUpdateContextBase context = null;
                foreach (var step in steps)
                {
                    try
                    {
                        recorder.Execute(updateLog, step.Step);
                    }
                    catch (InvalidOperationException)
                    {
                        // The log refuses a step it already holds: applied at an earlier start.
                        continue;
                    }

                    var provider = step.Provider.Value;
                    applied.Push(provider);
                    try
                    {
                        context = provider.Execute(context);
                    }
                    catch (UpdateStepException)
                    {
                        foreach (var done in applied)
                        {
                            context = done.Rollback(context);
                        }
                        updateLog.Rollback();
                        return false;
                    }
                }
                updateLog.Commit();
            }
            return true;
        }
    }
}
