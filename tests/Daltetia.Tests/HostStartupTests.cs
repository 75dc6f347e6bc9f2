/*
 * Composes test update steps in a MEF container with the assembly of ISecureLiteDatabaseProvider
 * and one exception data provider type loaded by name, then runs ApplyDatabaseUpdates against an
 * update log in a per-test temp folder. All steps write into one shared Journal, so the tests read
 * off which steps ran, in what order, with which context, and which were undone. Running twice on
 * the same container stands for two starts of the program and shows what the update log keeps
 * between them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Daltetia.Database;
using Daltetia.Diagnostics.Providers;
using Daltetia.Host;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J32 start-up database updates: the Host's ApplyDatabaseUpdates runs the exported update steps
    /// against the update log of Daltetia.Database.Providers, composed by MEF as the Bootstrapper does.
    /// </summary>
    public class HostStartupTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance; Dispose removes it, and the no-steps test checks that it is
        /// never created.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-host-" + Guid.NewGuid().ToString("N"));

        string UpdateLog => Path.Combine(_dir, "logs", "updates.db");

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>What the steps did, in order; FailAt makes that step throw UpdateStepException.</summary>
        [Export, PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class Journal
        {
            /// <summary>
            /// Shared creation policy gives every step's import and GetExportedValue the same
            /// instance, so all lines land in one list.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Zero makes no step fail, since the step numbers here are 1 to 3.
            /// </summary>
            public int FailAt;
        }

        sealed class Context : AggregatedUpdateContextBase
        {
            /// <summary>
            /// The number of the step that produced this context, so the next step's journal line
            /// shows what it was handed.
            /// </summary>
            public int Step;
        }

        public abstract class Step : IDatabaseUpdateStepProvider
        {
            [Import] public Journal Journal { get; set; }

            protected abstract int No { get; }

            public AggregatedUpdateContextBase Execute(AggregatedUpdateContextBase context)
            {
                // A context that is not a Context, such as the one the first step receives, is
                // logged as "after 0".
                Journal.Lines.Add($"run {No} after {(context as Context)?.Step ?? 0}");
                if (Journal.FailAt == No)
                    throw new UpdateStepException("step " + No);
                return new Context { Step = No };
            }

            public AggregatedUpdateContextBase Rollback(AggregatedUpdateContextBase context)
            {
                Journal.Lines.Add($"undo {No}");
                return context;
            }
        }

        // Declared out of order: the Step number decides.
        [ExportDatabaseUpdateStep(3, TargetRepository.DriveDb, "third")] public sealed class Third : Step { protected override int No => 3; }
        [ExportDatabaseUpdateStep(1, TargetRepository.DriveDb, "first")] public sealed class First : Step { protected override int No => 1; }
        [ExportDatabaseUpdateStep(2, TargetRepository.DriveDb, "second")] public sealed class Second : Step { protected override int No => 2; }

        static CompositionContainer Container(params Type[] steps)
        {
            var types = new List<Type>(steps) { typeof(Journal) };
            // The type is looked up by its full name, and the true argument makes a missing type
            // throw instead of returning null.
            types.Add(typeof(LogDbFactory).Assembly.GetType("Daltetia.Diagnostics.Providers.AppendFileInfoExceptionDataProvider", true));
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(ISecureLiteDatabaseProvider).Assembly),
                new TypeCatalog(types)), true);
            // Any part importing IEventAggregator gets this one instance.
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            return container;
        }

        bool Run(CompositionContainer container) => new ApplyDatabaseUpdates(UpdateLog).Execute(container);

        [Fact]
        public void Steps_run_once_in_step_order_each_given_the_previous_context()
        {
            using (var container = Container(typeof(Third), typeof(First), typeof(Second)))
            {
                var journal = container.GetExportedValue<Journal>();

                Assert.True(Run(container));
                // The types were passed as Third, First, Second, yet steps run 1, 2, 3, and each
                // sees the previous step's number.
                Assert.Equal(new[] { "run 1 after 0", "run 2 after 1", "run 3 after 2" }, journal.Lines);

                // The next start finds all three in the update log.
                Assert.True(Run(container));
                // Still three lines: the second start adds none because the update log records all
                // three steps.
                Assert.Equal(3, journal.Lines.Count);
            }
        }

        [Fact]
        public void Failing_step_rolls_back_in_reverse_and_records_nothing_so_the_next_start_runs_all_again()
        {
            using (var container = Container(typeof(First), typeof(Second), typeof(Third)))
            {
                var journal = container.GetExportedValue<Journal>();
                journal.FailAt = 2;

                Assert.False(Run(container));
                // Step 2 logs its run before it throws, and is then undone along with step 1, in
                // reverse order.
                Assert.Equal(new[] { "run 1 after 0", "run 2 after 1", "undo 2", "undo 1" }, journal.Lines);

                journal.Lines.Clear();
                journal.FailAt = 0;
                Assert.True(Run(container));
                // The failed run recorded nothing, so all three steps run again, starting from
                // context 0.
                Assert.Equal(new[] { "run 1 after 0", "run 2 after 1", "run 3 after 2" }, journal.Lines);
            }
        }

        [Fact]
        public void Without_steps_start_up_goes_on_and_writes_no_update_log()
        {
            using (var container = Container())
            {
                Assert.True(Run(container));
                // With no steps, not even the temp folder is created, so no update log is written.
                Assert.False(Directory.Exists(_dir));
            }
        }
    }
}
