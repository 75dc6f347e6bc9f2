/*
 * Handles drag and drop on the no-libraries screen. DragOver applies the preset-library-files
 * effects, and Drop parses the dropped list through the authorization filter before anything else
 * happens. The commands, both callbacks and the error flag are set from outside this class. The
 * instance is shared, so whoever configures it configures the one screen.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The screen shown while no library exists: new, browse, or drop library files. The owner sets
    /// the commands and the two callbacks; a drop is announced through AnalyzingDroppedFiles and
    /// then handed to ProcessFiles when it holds at least one approved file.
    /// </summary>
    [Export(typeof(NoLibsInputViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NoLibsInputViewModel : BindableBase, IDropTarget
    {
        private readonly IFileDropListAuthorizationFilterProvider _dropListAuthorizationFilterProvider;
        private readonly IDropPayloadDragOverEffectsProvider _effectsProvider;
        private bool _isError;

        [ImportingConstructor]
        internal NoLibsInputViewModel(IFileDropListAuthorizationFilterProvider dropListAuthorizationFilterProvider, DefaultDropListEffectsProviders effectsProvider)
        {
            _dropListAuthorizationFilterProvider = dropListAuthorizationFilterProvider;
            // Only the preset-library-files provider is taken from the default set, so drag-over
            // feedback follows its rules alone.
            _effectsProvider = effectsProvider.PresetLibrariesFiles;
        }

        public CreateLibraryCommand NewCommand { get; set; }

        public OemImportPresetLibraryCommand BrowseCommand { get; set; }

        public Func<IFileDropListAuthorizationResult, Task> ProcessFiles { get; set; }

        public Action AnalyzingDroppedFiles { get; set; }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public void DragOver(IDropInfo dropInfo)
        {
            _effectsProvider.Apply(dropInfo);
        }

        /// <summary>
        /// Drop returns void, so the drag-drop framework does not wait for ProcessFiles to finish.
        /// </summary>
        public async void Drop(IDropInfo dropInfo)
        {
            var result = _dropListAuthorizationFilterProvider.Parse(dropInfo);
            // Any other state, such as a drop with no approved file, returns here without calling
            // either callback.
            if (result.State != FileDropListAuthorizationSummary.AllApproved
                && result.State != FileDropListAuthorizationSummary.ApprovedAndRepudiated)
            {
                return;
            }

            // Both callbacks are optional; with neither set, an approved drop does nothing.
            AnalyzingDroppedFiles?.Invoke();
            if (ProcessFiles != null)
            {
                await ProcessFiles(result);
            }
        }

        /// <summary>
        /// Enter and leave need no handling, because all feedback comes from DragOver.
        /// </summary>
        public void DragEnter(IDropInfo dropInfo) { }

        public void DragLeave(IDropInfo dropInfo) { }
    }
}
