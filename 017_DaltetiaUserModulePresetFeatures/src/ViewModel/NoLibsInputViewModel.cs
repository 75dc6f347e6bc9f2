using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The screen shown while no user library exists: new, browse, or drop library files. The
    /// owner sets the commands and the handlers; a drop is parsed here and handed to ProcessFiles.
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
            _effectsProvider = effectsProvider.PresetLibrariesFiles;
        }

        public CreateLibraryCommand NewCommand { get; set; }

        public UserImportPresetLibraryCommand BrowseCommand { get; set; }

        /// <summary>
        /// Handles the parsed file list of a drop.
        /// </summary>
        public Func<IFileDropListAuthorizationResult, Task> ProcessFiles { get; set; }

        /// <summary>
        /// Called when a drop arrives, before its files are processed.
        /// </summary>
        public Action AnalyzingDroppedFiles { get; set; }

        /// <summary>
        /// True after an install failed.
        /// </summary>
        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragOver(IDropInfo dropInfo)
        {
            _effectsProvider.Apply(dropInfo);
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Only drops with at least one approved file are handed on.
        /// </summary>
        public async void Drop(IDropInfo dropInfo)
        {
            var result = _dropListAuthorizationFilterProvider.Parse(dropInfo);
            if (result.State != FileDropListAuthorizationSummary.AllApproved
                && result.State != FileDropListAuthorizationSummary.ApprovedAndRepudiated)
                return;
            AnalyzingDroppedFiles?.Invoke();
            if (ProcessFiles != null)
                await ProcessFiles(result);
        }
    }
}
