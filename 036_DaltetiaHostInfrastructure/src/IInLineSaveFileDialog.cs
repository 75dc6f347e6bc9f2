/*
 * Save-dialog contract where Show returns a bool and FilePath exposes a path string.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure
{
    public interface IInLineSaveFileDialog
    {
        bool Show();
        string FilePath { get; }
    }
}
