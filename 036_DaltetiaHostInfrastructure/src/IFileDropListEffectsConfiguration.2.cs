/*
 * Contract setting a regex and the drag-drop effects to use on a match and on no match.
 */
namespace Daltetia.Host.Infrastructure;

using System.Text.RegularExpressions;
using System.Windows;

public interface IFileDropListEffectsConfiguration
{
    void Configure(Regex patternMatcher, DragDropEffects match, DragDropEffects noMatch);
}
