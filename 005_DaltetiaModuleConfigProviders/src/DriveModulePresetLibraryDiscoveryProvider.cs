using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Opens every preset library file in the library folders and registers it in the shared
    /// <see cref="DiscoveredPresetLibraries"/>. Files that are logs, temporary or backup copies
    /// (the ExclusionFilePattern resources) are skipped; a file that does not open as a library is
    /// left where it is (the connection factory logs why). Start returns when discovery is done,
    /// after raising Completed; it runs once, a later Start only raises Completed again.
    /// </summary>
    [Export(typeof(IDriveModulePresetLibraryDiscoveryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModulePresetLibraryDiscoveryProvider : IDriveModulePresetLibraryDiscoveryProvider
    {
        private readonly ExportFactory<IDriveModuleLibraryFoldersProvider> _foldersFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connectionFactory;
        private readonly DiscoveredPresetLibraries _libraries;

        [ImportingConstructor]
        public DriveModulePresetLibraryDiscoveryProvider(ExportFactory<IDriveModuleLibraryFoldersProvider> foldersFactory,
            ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> connectionFactory,
            IDiscoveredPresetLibraries discoveredLibraries)
        {
            _foldersFactory = foldersFactory;
            _connectionFactory = connectionFactory;
            _libraries = (DiscoveredPresetLibraries)discoveredLibraries;
        }

        public event EventHandler Completed;

        public void Start()
        {
            if (_libraries.State != DriveModulePresetLibraryState.Unstarted)
            {
                MulticastEventer.CallAllAndCatch(Completed, this);
                return;
            }

            _libraries.Update(DriveModulePresetLibraryState.Locating);
            try
            {
                Discover();
            }
            finally
            {
                _libraries.Update(DriveModulePresetLibraryState.Completed);
                MulticastEventer.CallAllAndCatch(Completed, this);
            }
        }

        private void Discover()
        {
            var exclusions = new[] { Resources.ExclusionFilePattern01, Resources.ExclusionFilePattern02, Resources.ExclusionFilePattern03, Resources.ExclusionFilePattern04, Resources.ExclusionFilePattern05 };
            var libraries = new List<IDriveModulePresetLibraryConnection>();

            using (var folders = _foldersFactory.CreateExport())
            using (var connector = _connectionFactory.CreateExport())
            {
                foreach (var folder in folders.Value.Create().Where(i => i.Directory.Exists))
                {
                    foreach (var file in new FetchRepositoryFileInfosProvider().Fetch(folder.Directory, exclusions))
                    {
                        if (connector.Value.TryOpen(file.FullName, out var library))
                        {
                            libraries.Add(library);
                        }
                    }
                }
            }

            _libraries.Initialise(libraries.OfType<IUserDriveModulePresetLibraryProvider>(),
                Enumerable.Empty<IPublicDriveModulePresetLibraryProvider>(),
                libraries.OfType<IMasterDriveModulePresetLibraryProvider>());
        }
    }
}
