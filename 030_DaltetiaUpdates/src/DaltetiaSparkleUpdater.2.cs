using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using CountlyAnalytics;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.WPF;
using Daltetia.Configuration;
using Daltetia.Session;
using Daltetia.Styles;

namespace Daltetia.Updates
{
    /// <summary>
    /// Standard wrapper around the netsparkle update checker
    /// </summary>
    [Export(typeof(IDaltetiaSparkleUpdate))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DaltetiaSparkleUpdater : SparkleUpdater, IDaltetiaSparkleUpdate, IDisposable
    {
        private readonly UIFactory _wpfFactory;

        /// <summary>
        /// Initialises a new instance of the <see cref="DaltetiaSparkleUpdater"/> class.
        /// </summary>
        /// <param name="installerBackupInfoFactory"> A factory for the installer backup information. </param>
        [ImportingConstructor]
        public DaltetiaSparkleUpdater(ExportFactory<IInstallerBackupInfo> installerBackupInfoFactory)
            : base(UpdatesSection.Default.Url, new Ed25519Checker(SecurityMode.Strict, null, "NetSparkle_Ed25519.pub", false, 26214400))
        {
            // Set the applications icon in the update dialogue with a 16 pixel width (quite small)
            var executablePath = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(executablePath);
            _wpfFactory = new UIFactory(icon.ToImageSource())
            {
                ReleaseNotesHTMLTemplate = BuildReleaseNotesTemplate(),
                AdditionalReleaseNotesHeaderHTML = "<style>body { font-family: Segoe UI; }</style>"
            };
            _wpfFactory.ProcessWindowAfterInit += ProcessWindowAfterInit;
            UIFactory = _wpfFactory;

            // Our extreneral (Ui) colours can change so we must make sure the release notes html is updated when they change.
            DaltetiaThemeManager.ThemeChanged += OnThemeChanged;

            // The seed brand is passed to the installer as OEM_ID, e.g. a brand of 7 gives
            // "OEM_ID=7"; an empty brand still sends "OEM_ID=".
            CustomInstallerArguments = "OEM_ID=" + OemSection.Default.SeedBrand;

            // Ensure the downloaded update relaunches correctly
            RelaunchAfterUpdate = true;

            string daltetiaUserAgentString = UpdatesSection.Default.UserAgent;
            AppCastDataDownloader = new DaltetiaSparkleAppCastDownloader(daltetiaUserAgentString);
            UpdateDownloader = new DaltetiaSparkleUpdateDownloader(daltetiaUserAgentString);

            // The export is disposed straight after reading the directory, so only the path string
            // outlives this block.
            using (ExportLifetimeContext<IInstallerBackupInfo> installerBackupInfo = installerBackupInfoFactory.CreateExport())
            {
                TmpDownloadFilePath = installerBackupInfo.Value.InstallerBackupDirectory.FullName;
            }

            // These handlers are removed again in Dispose; adding another subscription here needs
            // a matching removal there.
            DownloadHadError += DaltetiaSparkleUpdater_DownloadHadError;
            DownloadCanceled += DaltetiaSparkleUpdater_DownloadCanceled;
            DownloadedFileIsCorrupt += DaltetiaSparkleUpdater_DownloadedFileIsCorrupt;
            DownloadedFileThrewWhileCheckingSignature += DaltetiaSparkleUpdater_DownloadedFileThrewWhileCheckingSignature;
            UserRespondedToUpdate += DaltetiaSparkleUpdater_UserRespondedToUpdate;
        }

        /// <summary>
        /// This probably shouldn't be here but we need to ensure the windows created by netsparkle
        /// have appropriate UI colours
        /// </summary>
        /// <param name="window"></param>
        /// <param name="factory"></param>
        private void ProcessWindowAfterInit(Window window, UIFactory factory)
        {
            // Netsparkle package does not expose update window
            if (window.Name == "UpdateAvailableWindowControl")
                return;

            // Falls back to fixed dark colours when the theme resource is missing or is not a
            // Brush, so the window is always given a value.
            Brush bgBrush = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
            Brush fgBrush = Application.Current.TryFindResource("ActiveForegroundBrush") as Brush ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(190, 190, 190));
            window.Background = bgBrush;
            window.Foreground = fgBrush;
            UpdateColours(window, fgBrush, bgBrush);
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            // Only affects release notes rendered after this call; windows already open keep their
            // colours.
            _wpfFactory.ReleaseNotesHTMLTemplate = BuildReleaseNotesTemplate();
        }

        /// <summary>
        /// As the theme can change after initialisation, we build the string more than once.
        /// </summary>
        /// <returns> The new release notes. </returns>
        private static string BuildReleaseNotesTemplate()
        {
            // Fallbacks match the RGB values used in ProcessWindowAfterInit: 190,190,190 is
            // #bebebe and 30,30,30 is #1e1e1e.
            string fg = GetResourceColorHex("ActiveForegroundBrush", "#bebebe");
            string bg = GetResourceColorHex("ApplicationBackgroundBrush", "#1e1e1e");

            // Inserting a string with colour codes we must double {{ to avoid runtime errors.
            return $@"<div style=""border: #ccc 3px solid; border-radius: 25px;"">
<div style=""background: {{3}}; background-color: {{3}}; color: black; font-size: 14px; padding: 5px; padding-top: 4px; padding-bottom: 0;"">
{{0}} ({{1}})
</div>
<div style=""padding: 5px; font-size: 14px;background-color: {bg}; color: {fg};"">{{2}}</div>
</div>";
        }

        /// <summary>
        /// Facilitates decimal (rgb) colour result conversion to hex
        /// </summary>
        /// <param name="resourceKey"></param>
        /// <param name="fallback"></param>
        /// <returns></returns>
        private static string GetResourceColorHex(string resourceKey, string fallback)
        {
            // Only a SolidColorBrush has one colour to convert; gradient or other brushes fall
            // back to the default hex.
            var brush = Application.Current.TryFindResource(resourceKey) as System.Windows.Media.SolidColorBrush;
            if (brush is not null)
            {
                System.Windows.Media.Color c = brush.Color;
                // Alpha is dropped, e.g. R=30, G=30, B=30 gives "#1E1E1E".
                return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            }
            return fallback;
        }

        /// <summary>
        /// Merges the colours of the window and its children with that of the current theme.
        /// </summary>
        /// <param name="parent"> The window, panel or usercontrol. </param>
        /// <param name="fgBrush"> The preferred theme foreground brush. </param>
        /// <param name="bgBrush"> The preferred theme background brush. </param>
        private void UpdateColours(DependencyObject parent, Brush fgBrush, Brush bgBrush)
        {
            // Pattern copied and augmented from DaltetiaWindow
            if (parent == null)
                return;

            // Walks the logical tree, so elements that exist only in templates are not reached.
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is System.Windows.Controls.Control control)
                {
                    control.Foreground = fgBrush;
                    control.Background = bgBrush;
                }

                // TextBlock is not a Control, so it needs its own branch to get theme colours.
                if (child is System.Windows.Controls.TextBlock textBlock)
                {
                    textBlock.Foreground = fgBrush;
                    textBlock.Background = bgBrush;
                }

                // A Button is also a Control, so it already has colours from the first branch;
                // here it additionally gets a border and a replacement template.
                if (child is System.Windows.Controls.Button button)
                {
                    button.BorderThickness = new Thickness(1);
                    button.BorderBrush = fgBrush;
                    // Corner radius 3, border 1, margin 5 and padding 5, all in device-independent
                    // units.
                    button.Template = CornerRadiusBorderFactory(bgBrush, fgBrush, 3, 1, 5, 5);
                }

                // Children that are not DependencyObjects, such as plain strings, become null and
                // the recursion stops at them.
                UpdateColours(child as DependencyObject, fgBrush, bgBrush);
            }
        }

        /// <summary>
        /// Provides a new button template which possess rounded corners and the preferred styles
        /// At present there's no other way to theme a button this way.
        /// </summary>
        /// <param name="bgBrush"> The new background brush. </param>
        /// <param name="borderBrush"> The new border brush. </param>
        /// <param name="radius"> The corner radius (CornerRadius). </param>
        /// <param name="borderThickness"> The new border thickness. </param>
        /// <param name="marginThickness"> The new margin thickness (dp). </param>
        /// <param name="paddingThickness"> The new padding thickness (dp). </param>
        /// <returns> The new button template </returns>
        private System.Windows.Controls.ControlTemplate CornerRadiusBorderFactory(System.Windows.Media.Brush bgBrush, System.Windows.Media.Brush borderBrush, double radius, double borderThickness, double marginThickness, double paddingThickness)
        {
            // Replacing the template drops the button's default visual states, such as hover and
            // pressed looks.
            System.Windows.Controls.ControlTemplate template = new(typeof(System.Windows.Controls.Button));

            System.Windows.FrameworkElementFactory border = new(typeof(System.Windows.Controls.Border));
            border.SetValue(System.Windows.Controls.Border.BackgroundProperty, bgBrush);
            border.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new CornerRadius(radius));
            border.SetValue(System.Windows.Controls.Border.BorderBrushProperty, borderBrush);
            border.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(borderThickness));
            border.SetValue(System.Windows.Controls.Border.MarginProperty, new Thickness(marginThickness));
            border.SetValue(System.Windows.Controls.Border.PaddingProperty, new Thickness(paddingThickness));

            System.Windows.FrameworkElementFactory content = new(typeof(System.Windows.Controls.ContentPresenter));
            content.SetValue(System.Windows.Controls.ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(System.Windows.Controls.ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);

            border.AppendChild(content);
            template.VisualTree = border;

            return template;
        }

        /// <summary>
        /// Track when a user responds to an update prompt
        /// </summary>
        private void DaltetiaSparkleUpdater_UserRespondedToUpdate(object sender, UpdateResponseEventArgs e)
        {
            // A result of None is logged as "UpdateClosed" so a dismissed dialog is told apart
            // from an explicit choice.
            string action = e.Result == UpdateAvailableResult.None ? "UpdateClosed" : e.Result.ToString();
            AppLogger.Log(action, e.UpdateItem.Version);
        }

        /// <summary>
        /// Track if the signature cannot be checked
        /// </summary>
        private void DaltetiaSparkleUpdater_DownloadedFileThrewWhileCheckingSignature(AppCastItem item, string path)
        {
            AppLogger.Log("DownloadedFileThrewWhileCheckingSignature", item.Version);
        }

        /// <summary>
        /// Track if the signature does not match
        /// </summary>
        private void DaltetiaSparkleUpdater_DownloadedFileIsCorrupt(AppCastItem item, string path)
        {
            AppLogger.Log("DownloadedFileIsCorrupt", item.Version);
        }

        /// <summary>
        /// Track if a download is cancelled
        /// </summary>
        private void DaltetiaSparkleUpdater_DownloadCanceled(AppCastItem item, string path)
        {
            AppLogger.Log("UpdateDownloadCanceled", item.Version);
        }

        /// <summary>
        /// An empty finalizer releases nothing, yet it makes every instance go through
        /// finalization.
        /// </summary>
        ~DaltetiaSparkleUpdater()
        { }

        /// <summary>
        /// Dispose of the sparkle updater
        /// </summary>
        public new void Dispose()
        {
            // Avoid sparkle bugs
            base.Dispose();
            // Removing the static ThemeChanged handler lets the theme manager stop referencing
            // this instance; without it the updater would stay alive and keep rebuilding
            // templates.
            DaltetiaThemeManager.ThemeChanged -= OnThemeChanged;
            DownloadHadError -= DaltetiaSparkleUpdater_DownloadHadError;
            DownloadCanceled -= DaltetiaSparkleUpdater_DownloadCanceled;
            DownloadedFileIsCorrupt -= DaltetiaSparkleUpdater_DownloadedFileIsCorrupt;
            DownloadedFileThrewWhileCheckingSignature -= DaltetiaSparkleUpdater_DownloadedFileThrewWhileCheckingSignature;
            UserRespondedToUpdate -= DaltetiaSparkleUpdater_UserRespondedToUpdate;
        }

        /// <summary>
        /// Log critical errors (no internet/access etc)
        /// </summary>
        private void DaltetiaSparkleUpdater_DownloadHadError(AppCastItem item, string path, Exception exception)
        {
            // The item's link and version are sent along with the exception so a failure can be
            // tied to a specific release and the temporary path.
            CrashLogger.LogException(exception, new System.Collections.Generic.Dictionary<string, string>
            {
                { "path", path },
                { "link", item.DownloadLink },
                { "version", item.Version }
            });
        }

        /// <inheritdoc/>
        protected override System.Threading.Tasks.Task RunDownloadedInstaller(string downloadFilePath)
        {
            return base.RunDownloadedInstaller(downloadFilePath);
        }

        /// <inheritdoc/>
        public System.Threading.Tasks.Task RunLocalInstaller(string downloadFilePath) => RunDownloadedInstaller(downloadFilePath);

        /// <inheritdoc/>
        System.Threading.Tasks.Task<UpdateInfo> IDaltetiaSparkleUpdate.CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions = false) => base.CheckForUpdatesAtUserRequest(ignoreSkippedVersions);

        /// <inheritdoc/>
        void IDaltetiaSparkleUpdate.StartLoop(bool doInitialCheck, bool forceInitialCheck) => base.StartLoop(doInitialCheck, forceInitialCheck);
    }
}
