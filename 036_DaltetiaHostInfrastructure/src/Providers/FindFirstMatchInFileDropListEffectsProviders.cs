/*
 * Decides a drag-over effect from the dropped files. The first path that matches the configured
 * pattern gives the match effect, and anything else, including data that is not a file drop list,
 * gives the no-match effect.
 */
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Exported under the contract name that DefaultDropListEffectsProviders imports; NonShared
    /// means each CreateExport yields a separate instance with its own configuration.
    /// </summary>
    [Export("C2A47F2B-A701-4F73-A016-9A5F16AE4BD4.DragOver",typeof(IDropPayloadDragOverEffectsProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FindFirstMatchInFileDropListEffectsProviders : IDropPayloadDragOverEffectsProvider, IFileDropListEffectsConfiguration
    {
        private Regex _patterns;
        private DragDropEffects _match;
        private DragDropEffects _noMatch;

        /// <summary>
        /// Must run before Apply, which reads _patterns; equal effects are rejected because the
        /// provider could then not tell a match from a non-match.
        /// </summary>
        public void Configure(Regex patternMatcher, DragDropEffects match, DragDropEffects noMatch)
        {
            if (patternMatcher == null)
            {
                throw new System.ArgumentNullException("patternMatcher");
            }

            if(match == noMatch) { throw new System.ArgumentException("match"); }

            _patterns = patternMatcher;
            _match = match;
            _noMatch = noMatch;
        }

        public void Apply(IDropInfo info)
        {
            if (info.Data is DataObject data && data.ContainsFileDropList())
            {
                var list = data.GetFileDropList();
                foreach (var item in list)
                {
                    if (_patterns.IsMatch(item))
                    {
                        info.Effects = _match;
                        return;
                    }
                    
                }

                info.Effects = _noMatch;
            }
            else
            {
                info.Effects = _noMatch;
            }
        }
    }
}
