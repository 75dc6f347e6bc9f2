/*
 * Adds a new drive-module preset to whichever folder is currently targeted. Setting TargetFolder
 * moves the Ready/NotReady subscriptions to that folder's root library connection and raises
 * CanExecuteChanged. CanExecute then allows the command only for a non-device folder whose
 * connection is ready. Execute first runs the add-preset policy check and shows any violations in
 * a dialog. If there are none, it builds the preset on a background task, names it uniquely among
 * the folder's presets, inserts it into the library and adds the folder entry.
 */
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.OemModulePreset.Features.Module.Properties;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(AddNewPresetCommand)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddNewPresetCommand : ICommand
    {
        private readonly INewDriveModuleLibraryPresetFactory _factory;
        private readonly DialogProvider _dialogProvider;
        private readonly ExportFactory<ObjectNamingStrategyProvider> _nameFactory;
        private readonly IAddPresetToFolderPolicyProvider _policy;
        private Folder _targetFolder;
        /// <summary>
        /// The connection whose events this command is currently subscribed to; the setter keeps it
        /// equal to TargetFolder's root provider, or null when there is no folder.
        /// </summary>
        private IDriveModulePresetLibraryConnection _presetLibConnection;

        [ImportingConstructor]
        public AddNewPresetCommand(ExportFactory<ObjectNamingStrategyProvider> nameFactory,
                                   IAddPresetToFolderPolicyProvider policy,
                                   DialogProvider dialogProvider,
                                   INewDriveModuleLibraryPresetFactory factory)
        {
            _factory = factory;
            _dialogProvider = dialogProvider;
            _nameFactory = nameFactory;
            _policy = policy;
        }

        public event EventHandler CanExecuteChanged;

        public Folder TargetFolder
        {
            get
            {
                return _targetFolder;
            }

            set
            {
                _targetFolder = value;

                // Detaches from the old connection when the new folder belongs to a different
                // provider or is null, so a previous library no longer raises CanExecuteChanged
                // here.
                if (_presetLibConnection != null
                    && !ReferenceEquals(_presetLibConnection, _targetFolder?.Root.Provider))
                {
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                // Subscribes only when the provider actually changed, so retargeting to another
                // folder of the same library does not add the handlers twice.
                if (_targetFolder != null
                    && !ReferenceEquals(_presetLibConnection, _targetFolder.Root.Provider))
                {
                    _presetLibConnection = _targetFolder.Root.Provider;
                    _presetLibConnection.Ready += this.LibraryReadyChanged;
                    _presetLibConnection.NotReady += this.LibraryReadyChanged;
                }

                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shared by both Ready and NotReady: either change can flip CanExecute, so listeners are
        /// asked to re-query it.
        /// </summary>
        private void LibraryReadyChanged(object sender, EventArgs e) =>
            SafeGuiInvoker.TryInvoke(
                () => Daltetia.Host.Infrastructure.Events.MulticastEventer.CallAllAndCatch(CanExecuteChanged, this), true);

        public bool CanExecute(object parameter) =>
            _targetFolder != null
            && !_targetFolder.IsDeviceFolder
            && _presetLibConnection != null
            && _presetLibConnection.IsReady;

        public async void Execute(object parameter)
        {
            if (TargetFolder == null)
            {
                return;
            }

            // Copies the folder into a local so the policy check, the awaited creation and the
            // final AddPreset all use the same folder, even if TargetFolder is reassigned during
            // the await.
            var targetFolder = TargetFolder;
            AddPresetPoliciesResult result = _policy.Parse(targetFolder);
            if (result.IsNoViolations)
            {
                // The parameter must be an AddModuleConfigItem; any other type makes this cast
                // throw.
                var presetConfig = (AddModuleConfigItem)parameter;
                // Only existing presets count as taken names; subfolders are ignored. The query is
                // lazy and is enumerated inside NextName.
                var prohibitedNames = targetFolder.SubItems.OfType<DriveModulePresetInfo>().Select(i => i.Name);

                using (var nf = _nameFactory.CreateExport())
                {
                    var nextName = nf.Value.NextName(prohibitedNames, Resources.PresetDefaultName);

                    // The factory call runs on a thread-pool task; the rest of the method resumes
                    // after it completes, still inside the using, so the naming export is disposed
                    // only after the insert.
                    var newPreset = await Task.Factory.StartNew(() =>
                    {
                        return _factory.Create(Resources.DspDefaultName, presetConfig.ChannelCount, null);
                    });

                    // The root provider must implement both the amendable and the master-library
                    // interfaces, or these casts throw.
                    IDriveModulePresetLibraryAmendable updateProvider = (IDriveModulePresetLibraryAmendable)targetFolder.Root.Provider;
                    IMasterDriveModulePresetLibraryProvider oemLib = (IMasterDriveModulePresetLibraryProvider)targetFolder.Root.Provider;

                    newPreset.Name = nextName;
                    newPreset.Authorisation.AccountId = oemLib.OemId;
                    var preset = updateProvider.Insert(newPreset);                    
                    // The folder entry is tied to the library record through the Id returned by
                    // Insert, not through the preset object itself.
                    targetFolder.AddPreset(newPreset.Name, presetConfig.ChannelCount, preset.Id, newPreset.SlotNumber);
                }
            }
            else
            {
                // Each violation is placed on its own line, and the method returns without
                // creating anything.
                await _dialogProvider.ShowMessageAsync(Resources.CannotAddFolderMsgDialogTitle, string.Join("\r\n", result.PolicyViolations));
                return;
            }
        }
    }
}
