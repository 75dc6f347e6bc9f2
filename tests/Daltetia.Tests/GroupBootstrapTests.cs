using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Daltetia.Groups.Core;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.Session;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// The start-up group bootstrap runs on the shipped 3548/2 data, with the Host's catalogs,
    /// after the session bootstrap, as Bootstrapper.2's CreateShell and InitializeShell run them.
    /// </summary>
    public sealed class GroupBootstrapTests : IDisposable
    {
        /// <summary>Mono has no WPF dispatcher: the groups' posts run inline, as on the UI thread.</summary>
        internal sealed class InlinePoster : GroupsUiMarshaller.IUiPoster
        {
            public bool HasAccess => true;
            public void Post(Action action) => action();
        }

        readonly GroupsUiMarshaller.IUiPoster _poster = GroupsUiMarshaller.Poster;

        public GroupBootstrapTests() => GroupsUiMarshaller.Poster = new InlinePoster();

        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-groups-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            GroupsUiMarshaller.Poster = _poster;
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void The_group_bootstrap_builds_every_group_from_the_shipped_data()
        {
            var container = new CompositionContainer(new AggregateCatalog(
                HostCatalog.Create("Daltetia.Session.Providers.SessionDatabaseInfo"), new TypeCatalog(typeof(SessionStateTests.SessionFolderPart))), true);
            try
            {
                container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
                container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
                container.GetExportedValue<IBootstrapProvider>().Execute();

                var groups = container.GetExportedValue<GroupsSupervisorProviderBootStrapper>().Create();
                container.GetExportedValue<GroupsSupervisorProvider>().Start(groups);

                Assert.Equal(GroupId.All.Length, groups.Count);
            }
            finally
            {
                // As on the Host's exit: the session database closes, the groups go before the container that made them.
                (container.GetExportedValue<IGroupSessionInfoProvider>() as IDisposable)?.Dispose();
                container.GetExportedValue<GroupsSupervisorProvider>().Dispose();
                container.Dispose();
            }
        }
    }
}
