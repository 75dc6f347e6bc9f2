/*
 * Puts a reference to a single preset on the clipboard, and allows this only while that preset's
 * library connection is ready. Setting Target rehooks Ready/NotReady on the preset's root provider
 * and raises CanExecuteChanged. Readiness changes re-raise it through LibraryReadyChanged. Execute
 * serializes a PresetCopySource holding the preset's name, id and library file path with
 * BinaryFormatter into the clipboard format "BinaryData".
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Input;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Clipboard = System.Windows.Clipboard;
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(CopyPresetCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CopyPresetCommand : ICommand
    {
        private PresetInfoViewModel _target;
        /// <summary>
        /// This is null whenever Target is null. Otherwise it is the provider of the target
        /// preset's root, with one handler pair attached.
        /// </summary>
        IDriveModulePresetLibraryConnection _presetLibConnection;      

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// CanExecute is false with no target or while the library is not ready. The parameter
        /// plays no part.
        /// </summary>
        public bool  CanExecute(object parameter) => (_presetLibConnection != null) && (_presetLibConnection.IsReady);


        public PresetInfoViewModel Target
        {
            get { return _target; }
            set
            {
                _target = value;

                // Detach from the old connection only when the target is cleared or the preset comes
                // from a different library, so handlers are never attached twice to the same connection.
                if (_presetLibConnection != null && (_target == null || _presetLibConnection != _target.Subject.Root.Provider))
                {
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                // This runs only when the field was just cleared or was never set, so the same
                // connection never gets a second subscription.
                if (_target != null && _presetLibConnection != _target.Subject.Root.Provider)
                {
                    _presetLibConnection = _target.Subject.Root.Provider;
                    _presetLibConnection.Ready += LibraryReadyChanged;
                    _presetLibConnection.NotReady += LibraryReadyChanged;
                }

                // This is raised even when the library did not change, because a new target can
                // still change what Execute would copy.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LibraryReadyChanged(object sender, EventArgs e)
        {
            // Both readiness events only prompt listeners to query CanExecute again, which reads
            // IsReady directly.
            SafeGuiInvoker.TryInvoke(() => MulticastEventer.CallAllAndCatch(CanExecuteChanged, this));
        }

        public async void Execute(object parameter)
        {
            

            // With no target there is nothing to copy and the clipboard stays untouched.
            if (Target == null)
                return;

            // The name, id and library path are all a paste needs to locate the preset again.
            PresetCopySource copySource = new PresetCopySource{Name = Target.Name, Id = Target.Subject.Id, Location = Target.Subject.Root.Provider.FilePath};
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, copySource);
                // Serialization and clipboard errors are not caught here, so they escape this
                // async void method.
                Clipboard.SetData("BinaryData", memoryStream.ToArray());
            }
        }
    }
}
