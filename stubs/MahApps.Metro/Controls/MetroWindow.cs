// Stand-in for MahApps.Metro 1.x (not served by NuGet here): only the members this program calls.
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A plain window that follows the applied ThemeManager theme (background/foreground) and
    /// carries the default settings for its message dialogs.
    /// </summary>
    public class MetroWindow : Window
    {
        static MetroWindow()
        {
            // Used until a theme is applied (an unresolved resource reference gives the default).
            BackgroundProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(SystemColors.WindowBrush));
        }

        public MetroWindow()
        {
            MetroDialogOptions = new MetroDialogSettings();
            SetResourceReference(BackgroundProperty, "WhiteColorBrush");
            SetResourceReference(ForegroundProperty, "BlackColorBrush");
        }

        /// <summary>Settings used by the dialogs of this window when a call passes none.</summary>
        public MetroDialogSettings MetroDialogOptions { get; set; }
    }
}
