/*
 * Plugs the update library into the app as a composition export, with a fresh instance for each
 * import because of NonShared. Each instance checks downloads against Ed25519 signatures in strict
 * mode, reads the cast from the configured URL, and uses the custom downloaders so every request
 * carries the configured User-Agent. The constructor also builds a WPF UI factory: its windows,
 * except the update-available window, are recolored from application theme resources, and its
 * release-notes HTML is rebuilt when the theme changes. Download and user-response events are
 * forwarded to the analytics loggers. Dispose detaches the static theme handler, which otherwise
 * keeps the instance reachable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Daltetia.Configuration;
using Daltetia.Session;
using Daltetia.Styles;

using NetSparkleUpdater;
using NetSparkleUpdater.UI.WPF;

namespace Daltetia.Updates
{
    [Export(typeof(IDaltetiaSparkleUpdate))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DaltetiaSparkleUpdater : SparkleUpdater, IDaltetiaSparkleUpdate, IDisposable
    {
        private readonly UIFactory _wpfFactory;

        [ImportingConstructor]
        public DaltetiaSparkleUpdater(
            ExportFactory<IInstallerBackupInfo> installerBackupInfoFactory
        ) : base(
            UpdatesSection.Default.Url,
            new NetSparkleUpdater.SignatureVerifiers.Ed25519Checker(
                NetSparkleUpdater.Enums.SecurityMode.Strict
            )
        )
        {
            // The icon associated with the entry executable becomes the window icon for the update
            // UI.
            string exePath = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);

            _wpfFactory = new UIFactory(IconUtilities.ToImageSource(icon))
            {
                ReleaseNotesHTMLTemplate = BuildReleaseNotesTemplate(),
                AdditionalReleaseNotesHeaderHTML = "<style>body { font-family: Segoe UI; }</style>",
            };

            // Runs after each update window is initialized, which is where theme colors are
            // applied.
            _wpfFactory.ProcessWindowAfterInit += ProcessWindowAfterInit;

            UIFactory = _wpfFactory;

            DaltetiaThemeManager.ThemeChanged += OnThemeChanged;

            // The installer is launched with OEM_ID set to the current seed brand.
            CustomInstallerArguments = $"OEM_ID={OemSection.Default.SeedBrand}";
            RelaunchAfterUpdate = true;

            string userAgentString = UpdatesSection.Default.UserAgent;
            // LogWriter is the base class's writer at this point, so cast download failures go to
            // the same log as the rest of the updater.
            AppCastDataDownloader = new DaltetiaSparkleAppCastDownloader(userAgentString, LogWriter);
            UpdateDownloader = new DaltetiaSparkleUpdateDownloader(userAgentString);

            // The export is created only to read the backup directory and is disposed right away;
            // downloaded installers are then written into that directory.
            using (var installerBackupInfo = installerBackupInfoFactory.CreateExport())
            {
                TmpDownloadFilePath = installerBackupInfo.Value.InstallerBackupDirectory.FullName;
            }

            // Every handler attached here is detached again in Dispose.
            DownloadHadError += DaltetiaSparkleUpdater_DownloadHadError;
            DownloadCanceled += DaltetiaSparkleUpdater_DownloadCanceled;
            DownloadedFileIsCorrupt += DaltetiaSparkleUpdater_DownloadedFileIsCorrupt;
            DownloadedFileThrewWhileCheckingSignature += DaltetiaSparkleUpdater_DownloadedFileThrewWhileCheckingSignature;
            UserRespondedToUpdate += DaltetiaSparkleUpdater_UserRespondedToUpdate;
        }

        private void ProcessWindowAfterInit(Window window, UIFactory factory)
        {
            // The update-available window keeps its own colors; every other window receives the
            // theme brushes.
            if (window.Name == "UpdateAvailableWindowControl") return;

            // The fallbacks apply when a key is missing or its resource is not a Brush, giving
            // dark grey backgrounds with light grey text.
            Brush bg = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush
                     ?? new SolidColorBrush(Color.FromRgb(30, 30, 30));
            Brush fg = Application.Current.TryFindResource("ActiveForegroundBrush") as Brush
                     ?? new SolidColorBrush(Color.FromRgb(190, 190, 190));

            window.Background = bg;
            window.Foreground = fg;
            UpdateColours(window, fg, bg);
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            // Only the template is rebuilt, so later release-notes views get the new body colors;
            // windows that are already open are not recolored here.
            _wpfFactory.ReleaseNotesHTMLTemplate = BuildReleaseNotesTemplate();
        }

        /// <summary>
        /// Placeholders {0} to {3} are left for whoever formats the template, while the body colors
        /// are baked in from the current theme. That baking is why OnThemeChanged must call this
        /// again.
        /// </summary>
        private static string BuildReleaseNotesTemplate()
        {
            string bgHex = GetResourceColorHex("ApplicationBackgroundBrush", "#1e1e1e");
            string fgHex = GetResourceColorHex("ActiveForegroundBrush", "#bebebe");

            return "<div style=\"border: #ccc 3px solid; border-radius: 25px;\">\r\n" +
                   "<div style=\"background: {3}; background-color: {3}; color: black; font-size: 14px; padding: 5px; padding-top: 4px; padding-bottom: 0;\">\r\n" +
                   "{0} ({1})\r\n" +
                   "</div>\r\n" +
                   "<div style=\"padding: 5px; font-size: 14px;background-color: " + bgHex + "; color: " + fgHex + ";\">{2}</div>\r\n" +
                   "</div>";
        }

        private static string GetResourceColorHex(string resourceKey, string fallback)
        {
            // Only a SolidColorBrush can be turned into hex; a gradient brush or a missing key
            // returns the fallback. Example: Color (30, 30, 30) gives "#1E1E1E", and alpha is
            // dropped.
            if (Application.Current.TryFindResource(resourceKey) is SolidColorBrush brush)
            {
                Color c = brush.Color;
                return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            }
            return fallback;
        }

        /// <summary>
        /// Walks the logical tree depth-first and repaints each element. A Button is also a
        /// Control, so it gets both branches: first the colors, then its border and template.
        /// </summary>
        private void UpdateColours(DependencyObject parent, Brush fgBrush, Brush bgBrush)
        {
            if (parent == null) return;

            foreach (object visual in LogicalTreeHelper.GetChildren(parent))
            {
                if (visual is Control)
                {
                    var control = visual as Control;
                    control.Foreground = fgBrush;
                    control.Background = bgBrush;
                }

                if (visual is TextBlock)
                {
                    var textBlock = visual as TextBlock;
                    textBlock.Foreground = fgBrush;
                    textBlock.Background = bgBrush;
                }

                if (visual is Button)
                {
                    var button = visual as Button;
                    button.BorderThickness = new Thickness(1);
                    button.BorderBrush = fgBrush;
                    // Each button gets its own new template with a 3 px corner radius, a 1 px
                    // border, a 5 px margin and 5 px padding.
                    button.Template = CornerRadiusBorderFactory(bgBrush, fgBrush, 3, 1, 5, 5);
                }

                // Children that are not DependencyObjects, such as plain strings, become null here
                // and end the recursion at the null check above.
                UpdateColours(visual as DependencyObject, fgBrush, bgBrush);
            }
        }

        /// <summary>
        /// Replaces the button's whole visual tree with one rounded Border around a centered
        /// ContentPresenter, so the button's content stays visible while its look comes only from
        /// these values.
        /// </summary>
        private ControlTemplate CornerRadiusBorderFactory(Brush bgBrush, Brush borderBrush, double radius, double borderThickness, double marginThickness, double paddingThickness)
        {
            var template = new ControlTemplate(typeof(Button));
            var outerBorder = new FrameworkElementFactory(typeof(Border));
            outerBorder.SetValue(Border.BackgroundProperty, bgBrush);
            outerBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(radius));
            outerBorder.SetValue(Border.BorderBrushProperty, borderBrush);
            outerBorder.SetValue(Border.BorderThicknessProperty, new Thickness(borderThickness));
            outerBorder.SetValue(FrameworkElement.MarginProperty, new Thickness(marginThickness));
            outerBorder.SetValue(Border.PaddingProperty, new Thickness(paddingThickness));

            var contentPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            contentPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            contentPresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            outerBorder.AppendChild(contentPresenter);

            template.VisualTree = outerBorder;
            return template;
        }

        private void DaltetiaSparkleUpdater_UserRespondedToUpdate(object sender, NetSparkleUpdater.Events.UpdateResponseEventArgs e)
        {
            // A None result means the window was closed without a choice and is logged as
            // "UpdateClosed"; other results are logged by enum name, each with the item's version.
            string action = e.Result == NetSparkleUpdater.Enums.UpdateAvailableResult.None ? "UpdateClosed" : e.Result.ToString();
            CountlyAnalytics.AppLogger.Log(action, e.UpdateItem.Version);
        }

        private void DaltetiaSparkleUpdater_DownloadedFileThrewWhileCheckingSignature(AppCastItem item, string path)
        {
            CountlyAnalytics.AppLogger.Log("DownloadedFileThrewWhileCheckingSignature", item.Version);
        }

        private void DaltetiaSparkleUpdater_DownloadedFileIsCorrupt(AppCastItem item, string path)
        {
            CountlyAnalytics.AppLogger.Log("DownloadedFileIsCorrupt", item.Version);
        }

        private void DaltetiaSparkleUpdater_DownloadCanceled(AppCastItem item, string path)
        {
            CountlyAnalytics.AppLogger.Log("UpdateDownloadCanceled", item.Version);
        }

        ~DaltetiaSparkleUpdater() { }

        /// <summary>
        /// This hides the base Dispose rather than overriding it. It runs through this class or
        /// IDisposable, which the class lists again so the interface maps here; a call through a
        /// SparkleUpdater-typed reference runs only the base Dispose and leaves these handlers
        /// attached.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();

            // Needed because the theme event is static and would otherwise hold this instance for
            // the life of the process.
            DaltetiaThemeManager.ThemeChanged -= OnThemeChanged;

            DownloadHadError -= DaltetiaSparkleUpdater_DownloadHadError;
            DownloadCanceled -= DaltetiaSparkleUpdater_DownloadCanceled;
            DownloadedFileIsCorrupt -= DaltetiaSparkleUpdater_DownloadedFileIsCorrupt;
            DownloadedFileThrewWhileCheckingSignature -= DaltetiaSparkleUpdater_DownloadedFileThrewWhileCheckingSignature;

            UserRespondedToUpdate -= DaltetiaSparkleUpdater_UserRespondedToUpdate;
        }

        private void DaltetiaSparkleUpdater_DownloadHadError(AppCastItem item, string path, Exception exception)
        {
            // Sends the exception to the crash logger along with the local file path, the download
            // link and the version, so a failed download can be traced to its item.
            CountlyAnalytics.CrashLogger.LogException(exception,
                new Dictionary<string, string>()
                {
                    { "path", path },
                    { "link", item.DownloadLink },
                    { "version", item.Version }
                }
            );
        }

        protected override System.Threading.Tasks.Task RunDownloadedInstaller(string downloadFilePath)
        {
            return base.RunDownloadedInstaller(downloadFilePath);
        }

        /// <summary>
        /// Launches the installer at <paramref name="downloadFilePath"/> the same way a downloaded update is launched.
        /// </summary>
        public System.Threading.Tasks.Task RunLocalInstaller(string downloadFilePath)
        {
            // Launches the local file through the same overridable path as a downloaded update, so
            // any change to RunDownloadedInstaller applies to both.
            return RunDownloadedInstaller(downloadFilePath);
        }
    }
}
