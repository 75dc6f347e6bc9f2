/*
 * Imports a preset when a JSON file is dropped onto a folder level. Apply reads the first dropped
 * file and deserializes it with Json.NET into an OemExternalPreset. It then asks an imported
 * IOemExternalPresetValidator whether to accept the preset. If accepted, a preset is added to the
 * target folder level's subject under the preferred name, with the preset's output channel count.
 * The fallback validator declared here accepts every preset.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using Daltetia.Oem.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    /// <summary>
    /// An <see cref="IDropPayloadAgentProvider"/> allows a user to import a module preset from a json file.
    /// </summary>
    [Export(typeof(IDropPayloadAgentProvider))]
    [DropPayloadAgentProviderMetadata(typeof(DataObject), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DropImportJsonPreset2FolderLevelProvider : IDropPayloadAgentProvider
    {
        /// <summary>
        /// MEF fills this with an exported validator. The fallback below is marked Shared, so if it
        /// is the one supplied, a single instance serves every importer.
        /// </summary>
        [Import] private IOemExternalPresetValidator _eternalPresetValidator;

        FolderLevelViewModel _destination;

        /// <inheritdoc />
        public event EventHandler Complete;

        /// <summary>
        /// Returns the display text of this provider
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Resources.String3;
        }

        /// <inheritdoc />
        public void Apply(IDropInfo dropInfo, object targetItem)
        {
            var externalPreset=new OemExternalPreset();
            // The provider metadata declares a DataObject source, and the cast relies on it. Only
            // the first path in the file drop list is read.
            var files = ((DataObject)dropInfo.Data).GetFileDropList();
            var path = files[0];
            using (StreamReader r = new StreamReader(path))
            {
                var json = r.ReadToEnd();
                // Json.NET maps JSON properties onto OemExternalPreset members. The result
                // replaces the default instance created above.
                externalPreset= JsonConvert.DeserializeObject<OemExternalPreset>(json);
            }

            _destination = (FolderLevelViewModel)targetItem;

            if (_eternalPresetValidator.IsValid(externalPreset))
            {
                // The channel count comes from the deserialized Preset.OutputChannels collection.
                _destination.Subject.AddPreset(externalPreset.PreferredPresetName, externalPreset.Preset.OutputChannels.Count,
                    567, 0);

            }


            throw new NotImplementedException();
        }

    }

    [Export(typeof(IOemExternalPresetValidator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FallBackOemExternalPresetValidator: IOemExternalPresetValidator { public bool IsValid(OemExternalPreset externalPreset) => true; }

    interface IOemExternalPresetValidator
    {
        bool IsValid(OemExternalPreset externalPreset);
    }
}
