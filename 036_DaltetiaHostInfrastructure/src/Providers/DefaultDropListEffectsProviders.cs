/*
 * Supplies a shared drag-over effects provider for preset-library files. It is built lazily on
 * first access from the exported factory, and it allows Move for paths ending in .lpr or .db and
 * None otherwise.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DefaultDropListEffectsProviders
    {
        private readonly Lazy<IDropPayloadDragOverEffectsProvider> _presetLib;

        public IDropPayloadDragOverEffectsProvider PresetLibrariesFiles => _presetLib.Value;

        [ImportingConstructor]
        internal DefaultDropListEffectsProviders([Import("C2A47F2B-A701-4F73-A016-9A5F16AE4BD4.DragOver")] ExportFactory<IDropPayloadDragOverEffectsProvider> dragOverFactory)
        {
            _presetLib = new Lazy<IDropPayloadDragOverEffectsProvider>(() =>
            {
                var context = dragOverFactory.CreateExport();
                var dragOver = context.Value;
                var factory = new FileExtensionFilterRegexFactory();
                ((IFileDropListEffectsConfiguration)dragOver).Configure(factory.Create("lpr", "db"), DragDropEffects.Move, DragDropEffects.None);
                return dragOver;
            });
        }
    }
}
