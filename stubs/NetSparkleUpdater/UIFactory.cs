// Stand-in for NetSparkleUpdater.UI.WPF 2.x (not served by NuGet here): holds the dialog settings; the stand-in updater opens no window.
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.UI.WPF
{
    public delegate void ProcessWindowAfterInitHandler(Window window, UIFactory factory);

    /// <summary>Settings for the update dialogs.</summary>
    public class UIFactory : IUIFactory
    {
        public UIFactory(ImageSource applicationIcon)
        {
            ApplicationIcon = applicationIcon;
        }

        /// <summary>Raised for each dialog window after it is built, before it is shown.</summary>
        public event ProcessWindowAfterInitHandler ProcessWindowAfterInit;

        public ImageSource ApplicationIcon { get; }

        /// <summary>HTML for one release's notes, with numbered placeholders the updater fills.</summary>
        public string ReleaseNotesHTMLTemplate { get; set; }

        public string AdditionalReleaseNotesHeaderHTML { get; set; }
    }

    public static class IconUtilities
    {
        /// <summary>The icon as a WPF image, or null for no icon.</summary>
        public static ImageSource ToImageSource(this Icon icon)
        {
            if (icon == null) return null;
            var image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            image.Freeze();
            return image;
        }
    }
}
