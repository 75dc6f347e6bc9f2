/*
 * Adds a new drive module preset to the folder held in TargetFolder. Setting TargetFolder raises
 * CanExecuteChanged, and CanExecute refuses a missing folder or a device folder. Execute first
 * checks the folder against the add-preset policy and reports any violations in a message dialog.
 * It then picks a preset name not used by the presets already in the folder and builds the preset
 * on a background task. It sets the account id from the current user type, inserts the preset into
 * the library behind the folder's root provider, and adds an entry to the folder using the
 * inserted preset's Id.
 */
using System;
using System.Windows.Input;
using Daltetia.ModuleConfig;
using System.ComponentModel.Composition;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using System.Linq;
using Daltetia.Security;
using Daltetia.UserModulePreset.Features.Module.Properties;
using System.Threading.Tasks;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// With Shared creation, MEF gives every importer in a container the same instance, so
    /// TargetFolder is state they all share.
    /// </summary>
    [Export(typeof(AddNewPresetCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddNewPresetCommand : ICommand
    {
        private readonly INewDriveModuleLibraryPresetFactory _factory;
        private readonly IAddPresetToFolderPolicyProvider _policy;
        private readonly DialogProvider _dialogProvider;
        private readonly ExportFactory<ObjectNamingStrategyProvider> _nameFactory;
        private Folder _targetFolder;

        [ImportingConstructor]
        public AddNewPresetCommand(ExportFactory<ObjectNamingStrategyProvider> nameFactory, INewDriveModuleLibraryPresetFactory factory, IAddPresetToFolderPolicyProvider policy, DialogProvider dialogProvider)
        {
            this._nameFactory = nameFactory;
            this._factory = factory;
            this._policy = policy;
            this._dialogProvider = dialogProvider;
        }

        public event EventHandler CanExecuteChanged;

        public Folder TargetFolder
        {
            get => this._targetFolder;
            // Raising CanExecuteChanged on every set lets bound controls query CanExecute again,
            // even when the same folder is set twice.
            set
            {
                this._targetFolder = value;
                this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return null != this._targetFolder && !this._targetFolder.IsDeviceFolder;
        }

        /// <summary>
        /// async void returns to its caller at the first await, so the caller cannot await
        /// completion or catch later exceptions.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (null == this.TargetFolder)
                return;

            // The folder is copied to a local, so a TargetFolder change during the awaits below
            // does not redirect this run.
            var targetFolder = this.TargetFolder;
            AddPresetPoliciesResult result = this._policy.Parse(targetFolder);
            if (!result.IsNoViolations)
            {
                // Each policy violation is shown on its own line, joined with CRLF.
                await this._dialogProvider.ShowMessageAsync("Cannot add folder", string.Join("\r\n", result.PolicyViolations));
                return;
            }

            // The parameter must be an AddModuleConfigItem, or this cast throws; its ChannelCount
            // goes to both the factory and AddPreset.
            AddModuleConfigItem presetConfig = (AddModuleConfigItem)parameter;

            // This query is lazy and runs when NextName enumerates it; only DriveModulePresetInfo
            // items count, so subfolder names do not block a name.
            var prohibitedNames = targetFolder.SubItems.OfType<DriveModulePresetInfo>().Select(i => i.Name);
            using (ExportLifetimeContext<ObjectNamingStrategyProvider> namingProvider = this._nameFactory.CreateExport())
            {
                string nextName = namingProvider.Value.NextName(prohibitedNames, Properties.Resources.PresetDefaultName);
                // The factory call runs on a thread-pool task, and the await resumes here with the
                // built preset.
                NewDriveModuleLibraryPreset newPreset = await Task.Factory.StartNew(() => this._factory.Create(Properties.Resources.DspDefaultName, presetConfig.ChannelCount, (AuthorisationInfo)null));
                // Default users get the current brand id and Oem users get the OEM id. Any other
                // user type leaves AccountId as the factory set it.
                switch (CurrentUserSecuityPrincipal.UserType)
                {
                    case AuthorisedUserType.DefaultUser:
                        newPreset.Authorisation.AccountId = CurrentBrandPrincipal.CurrentBrand.Id;
                        break;
                    case AuthorisedUserType.Oem:
                        newPreset.Authorisation.AccountId = CurrentUserSecuityPrincipal.OemInfo.Id;
                        break;
                }
                newPreset.Name = nextName;
                // The root provider must implement IDriveModulePresetLibraryAmendable or the cast
                // throws; the Id passed to AddPreset comes from the inserted preset Insert
                // returns.
                IDriveModuleLibraryPreset preset = ((IDriveModulePresetLibraryAmendable)targetFolder.Root.Provider).Insert(newPreset);
                targetFolder.AddPreset(newPreset.Name, presetConfig.ChannelCount,  preset.Id, newPreset.SlotNumber);
            }
        }
    }
}
