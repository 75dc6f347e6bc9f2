/*
 * Contract that sets which drag-drop effect to show when a regex matches and which to show when it
 * does not.
 */
using System.Text.RegularExpressions;
using System.Windows;

namespace Daltetia.Host.Infrastructure
{
    public interface IFileDropListEffectsConfiguration {
        void Configure(Regex patternMatcher, DragDropEffects match, DragDropEffects noMatch);
    }
}
