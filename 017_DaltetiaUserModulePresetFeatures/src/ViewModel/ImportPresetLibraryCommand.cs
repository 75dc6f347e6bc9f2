/*
 * Lets the user pick one file and copies it under a new GUID name into the application-data
 * library folder. It then opens the copy as a preset library, adds it to the discovered libraries
 * and publishes LibraryCreatedEvent. If the copy or the open fails, a message is shown instead. It
 * is a shared MEF part whose collaborators arrive through field imports.
 */
using Microsoft.Win32;
using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.ModuleConfig.Providers;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(ImportPresetLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ImportPresetLibraryCommand : ICommand
    {
        [Import]
        private DialogProvider _dialogProvider;
        [Import]
        private IEventAggregator _eventAggregator;
        [Import]
        private ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _libConnectorFac;
        [Import]
        private IDiscoveredPresetLibraries _presetLibraries;
        [Import]
        private IDriveModuleLibraryFoldersProvider _folders;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The command is always enabled, and this class never raises CanExecuteChanged.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// This is async void because ICommand.Execute must return void, and Import runs only after
        /// the dialog is confirmed.
        /// </summary>
        public async void Execute(object parameter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Properties.Resources.BrowseForDbFilter,
                Title = Properties.Resources.SelectForPresetDbTitle,
                InitialDirectory = Settings.Default.LastBrowseFolder
            };
            bool? dialogResult = openFileDialog.ShowDialog();
            // ShowDialog returns bool?, so a null result and a cancelled (false) result both stop
            // here.
            if (dialogResult != true)
                return;
            await this.Import(openFileDialog.FileName);
        }

        public async Task Import(string filename)
        {
            IReadOnlyCollection<IDriveModuleLibraryFolderInfo> folders = _folders.Create();
            // First throws InvalidOperationException if no folder has the ApplicationData type.
            IDriveModuleLibraryFolderInfo targetFoler = folders.First(i => i.FolderType == Environment.SpecialFolder.ApplicationData);
            // A fresh GUID name with no extension makes a collision unlikely; if one happened,
            // File.Copy without overwrite would throw IOException.
            string newName = Path.Combine(targetFoler.Directory.FullName, Guid.NewGuid().ToString());
            try
            {
                // The file is copied rather than moved, so the picked file stays where it is.
                File.Copy(filename, newName);
            }
            catch (System.UnauthorizedAccessException)
            {
                // Access failures and I/O failures show the same message and stop before any
                // library is opened.
                await _dialogProvider.ShowMessageAsync(Properties.Resources.UnableToCreateLib, Properties.Resources.TryAgainSoon);
                return;
            }
            catch (IOException)
            {
                await _dialogProvider.ShowMessageAsync(Properties.Resources.UnableToCreateLib, Properties.Resources.TryAgainSoon);
                return;
            }
            // Each import gets a new export, and disposing it releases the parts that the export
            // created.
            ExportLifetimeContext<IDriveModulePresetLibraryConnectionFactoryProvider> connectorExport = _libConnectorFac.CreateExport();
            IDriveModulePresetLibraryConnection lib;
            // TryOpen reports success through its return value and hands back the connection
            // through lib.
            if (connectorExport.Value.TryOpen(newName, out lib))
            {
                ((IAmendDiscoveredPresetLibraryEntries)_presetLibraries).Add((IUserDriveModulePresetLibraryProvider)lib);
                // Publishing comes after Add, so subscribers find the library already registered.
                _eventAggregator.GetEvent<LibraryCreatedEvent>().Publish((IUserDriveModulePresetLibraryProvider)lib);
            }
            else
            {
                // When the open fails, the copied file stays in the library folder.
                await _dialogProvider.ShowMessageAsync(Properties.Resources.UnableToCreateLib, Properties.Resources.TryAgainSoon);
            }
            connectorExport.Dispose();
        }
    }
}
