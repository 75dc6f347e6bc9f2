/*
 * Copies a reference to one preset onto the clipboard: its name, its id and the file path of the
 * library that owns the preset's root folder. The reference is serialized with BinaryFormatter and
 * stored as a byte array under the "BinaryData" format, and PasteRepositoryCommand later pastes it
 * into a folder. CanExecute is always true, so with a null Target Execute simply returns.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Input;
using Daltetia.Host.Infrastructure.Serializeable;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CopyPresetCommand : ICommand
    {
        private PresetInfoViewModel _target;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }
        public PresetInfoViewModel Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
                // Raised on every assignment, even though CanExecute never depends on Target.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public async void Execute(object parameter)
        {
            if (Target == null) { return; }

            // Location is the root provider's path, which the paste side passes to FindByFileName
            // to locate the source library again.
            var copySource = new PresetCopySource { Name = Target.Name, Id = Target.Subject.Id, Location = Target.Subject.Root.Provider.FilePath };
            using (var memoryStream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, copySource);
                // Storing the serialized bytes rather than the object means whoever reads the
                // clipboard must deserialize the array back into a PresetCopySource.
                Clipboard.SetData("BinaryData", memoryStream.ToArray());
            }
        }
    }
}
