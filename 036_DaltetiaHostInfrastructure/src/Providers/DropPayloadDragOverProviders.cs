/*
 * Decides the drag-over effect for dropped file lists. A configurable provider sets the match
 * effect when any dropped path fits a regex and the no-match effect otherwise. A shared holder
 * builds one such provider on first use, configured for the lpr and db extensions with Move and
 * None. The provider must be configured before Apply runs, since Apply reads the pattern that
 * Configure stores.
 */
namespace Daltetia.Host.Infrastructure.Providers {
    using Daltetia.Host.Infrastructure.Providers.Contracts;

    using GongSolutions.Wpf.DragDrop;

    using System;
    using System.ComponentModel.Composition;
    using System.Text.RegularExpressions;
    using System.Windows;

    [Export("C2A47F2B-A701-4F73-A016-9A5F16AE4BD4.DragOver", typeof(IDropPayloadDragOverEffectsProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FindFirstMatchInFileDropListEffectsProviders
        : IDropPayloadDragOverEffectsProvider, IFileDropListEffectsConfiguration {

        private Regex _patterns;
        private DragDropEffects _match;
        private DragDropEffects _noMatch;


        public void Configure(Regex patternMatcher, DragDropEffects match, DragDropEffects noMatch) {

            if (patternMatcher == null)
                throw new ArgumentNullException("patternMatcher");

            if (match == noMatch)
                throw new ArgumentException("match");

            _patterns = patternMatcher;

            _match = match;

            _noMatch = noMatch;
        }

        public void Apply(IDropInfo info){
            
            var dataObject = info.Data as DataObject;

            if (dataObject != null && dataObject.ContainsFileDropList()) {

                var files = dataObject.GetFileDropList();

                // The first matching path decides. Under the default configuration, dropping a.txt
                // and b.lpr yields Move, while a.txt alone yields None.
                foreach (var file in files) {

                    if (_patterns.IsMatch(file)) {
                        info.Effects = _match;
                        return;
                    }
                }

                info.Effects = _noMatch;
            }
            else {
                // Data that is not a DataObject, or that carries no file drop list, is treated as
                // a non-match.
                info.Effects = _noMatch;
            }
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DefaultDropListEffectsProviders {

        private readonly Lazy<IDropPayloadDragOverEffectsProvider> _presetLib;

        public IDropPayloadDragOverEffectsProvider PresetLibrariesFiles {
            get { return _presetLib.Value; }
        }

        [ImportingConstructor]
        internal DefaultDropListEffectsProviders(
            [Import("C2A47F2B-A701-4F73-A016-9A5F16AE4BD4.DragOver")]ExportFactory<IDropPayloadDragOverEffectsProvider> dragOverFactory) {

            // The export is created and configured once, on the first read of
            // PresetLibrariesFiles. Lazy's default mode makes that initialization happen once even
            // under concurrent reads.
            _presetLib =
                new Lazy<IDropPayloadDragOverEffectsProvider>(() => {

                    var result = dragOverFactory.CreateExport();

                    var fx = result.Value;

                    var config = (IFileDropListEffectsConfiguration)fx;

                    var matcher = new FileExtensionFilterRegexFactory();

                    config
                        .Configure(
                            matcher
                                .Create("lpr", "db"),
                                    DragDropEffects.Move,
                                        DragDropEffects.None);

                    return fx;
                });
        }
    }
}
