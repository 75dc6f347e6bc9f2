// Stand-in for NetSparkleUpdater 2.x (not served by NuGet here): a check fetches the appcast through AppCastDataDownloader,
// reads its items and reports those newer than the running program; signatures are not checked, no installer is
// downloaded and no window is shown (the outcome is written to LogWriter).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using NetSparkleUpdater.Downloaders;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater
{
    /// <summary>One release offered by the update feed.</summary>
    public class AppCastItem
    {
        public string Version { get; set; }

        public string DownloadLink { get; set; }
    }

    /// <summary>Outcome of an update check.</summary>
    public class UpdateInfo
    {
        public UpdateInfo(UpdateStatus status, List<AppCastItem> updates = null)
        {
            Status = status;
            Updates = updates ?? new List<AppCastItem>();
        }

        public UpdateStatus Status { get; }

        public List<AppCastItem> Updates { get; }
    }

    /// <summary>Logger that writes formatted messages to the trace listeners.</summary>
    public class LogWriter : ILogger
    {
        public virtual void PrintMessage(string message, params object[] arguments)
        {
            Trace.WriteLine(arguments == null || arguments.Length == 0 ? message : string.Format(message, arguments));
        }
    }

    /// <summary>
    /// The update checker. This stand-in reads the appcast (an RSS feed whose items carry a sparkle:version
    /// and an enclosure) and compares each item's version with the running program's; it downloads nothing,
    /// so the download events are never raised, and it runs a local installer when asked.
    /// </summary>
    public class SparkleUpdater : IDisposable
    {
        public SparkleUpdater(string appcastUrl, ISignatureVerifier signatureVerifier)
        {
            AppCastUrl = appcastUrl;
            SignatureVerifier = signatureVerifier;
            LogWriter = new LogWriter();
        }

        public event DownloadErrorEvent DownloadHadError;

        public event DownloadEvent DownloadCanceled;

        public event DownloadEvent DownloadedFileIsCorrupt;

        public event DownloadEvent DownloadedFileThrewWhileCheckingSignature;

        public event UserRespondedToUpdateEventHandler UserRespondedToUpdate;

        public string AppCastUrl { get; }

        public ISignatureVerifier SignatureVerifier { get; }

        public ILogger LogWriter { get; set; }

        public IUIFactory UIFactory { get; set; }

        public IAppCastDataDownloader AppCastDataDownloader { get; set; }

        public IUpdateDownloader UpdateDownloader { get; set; }

        /// <summary>Folder that downloaded installers are saved in.</summary>
        public string TmpDownloadFilePath { get; set; }

        /// <summary>Arguments passed to every installer run.</summary>
        public string CustomInstallerArguments { get; set; }

        public bool RelaunchAfterUpdate { get; set; }

        /// <summary>True between <see cref="StartLoop"/> and <see cref="Dispose"/>.</summary>
        public bool IsUpdateLoopRunning { get; private set; }

        /// <summary>Starts the loop; with <paramref name="doInitialCheck"/> the first check runs in the background.</summary>
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck)
        {
            IsUpdateLoopRunning = true;
            if (doInitialCheck)
                Task.Run(() => CheckForUpdates());
        }

        /// <summary>Reads the appcast and reports the items newer than the running program, newest first.</summary>
        public Task<UpdateInfo> CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions = false) => Task.Run(() => CheckForUpdates());

        UpdateInfo CheckForUpdates()
        {
            var data = (AppCastDataDownloader ?? new WebRequestAppCastDataDownloader()).DownloadAndGetAppCastData(AppCastUrl);
            List<AppCastItem> items;
            try
            {
                items = string.IsNullOrEmpty(data) ? null : ReadAppCast(data);
            }
            catch (XmlException)
            {
                items = null;
            }
            if (items == null)
            {
                LogWriter?.PrintMessage("Update check: {0} could not be read", AppCastUrl);
                return new UpdateInfo(UpdateStatus.CouldNotDetermine);
            }

            // The running program is the entry assembly; a host without one (a test runner) counts as this updater's assembly.
            var running = (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName().Version;
            var updates = items.Where(i => Version.TryParse(i.Version, out var v) && v > running)
                               .OrderByDescending(i => Version.Parse(i.Version)).ToList();
            LogWriter?.PrintMessage("Update check: {0} newer than {1} in {2}", updates.Count, running, AppCastUrl);
            return updates.Count > 0 ? new UpdateInfo(UpdateStatus.UpdateAvailable, updates) : new UpdateInfo(UpdateStatus.UpdateNotAvailable);
        }

        /// <summary>Each item's version is its enclosure's sparkle:version, else its own sparkle:version element.</summary>
        static List<AppCastItem> ReadAppCast(string data)
        {
            return XDocument.Parse(data).Descendants("item").Select(item =>
            {
                var enclosure = item.Element("enclosure");
                return new AppCastItem
                {
                    Version = (string)enclosure?.Attributes().FirstOrDefault(a => a.Name.LocalName == "version")
                              ?? (string)item.Elements().FirstOrDefault(e => e.Name.LocalName == "version"),
                    DownloadLink = (string)enclosure?.Attribute("url")
                };
            }).ToList();
        }

        /// <summary>
        /// Starts the installer at <paramref name="downloadFilePath"/> with <see cref="CustomInstallerArguments"/>
        /// (an .msi through msiexec) and closes the application so the installer can replace its files.
        /// </summary>
        protected virtual Task RunDownloadedInstaller(string downloadFilePath)
        {
            if (string.IsNullOrEmpty(downloadFilePath) || !File.Exists(downloadFilePath))
                return Task.FromException(new FileNotFoundException("Installer not found", downloadFilePath));

            var arguments = CustomInstallerArguments ?? "";
            var start = string.Equals(Path.GetExtension(downloadFilePath), ".msi", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("msiexec.exe", $"/i \"{downloadFilePath}\" {arguments}")
                : new ProcessStartInfo(downloadFilePath, arguments);
            start.UseShellExecute = true;
            Process.Start(start);
            LogWriter?.PrintMessage("Started installer {0}", downloadFilePath);

            var application = Application.Current;
            application?.Dispatcher.BeginInvoke(new Action(() => application.Shutdown()));
            return Task.CompletedTask;
        }

        /// <summary>Stops the loop.</summary>
        public void Dispose()
        {
            IsUpdateLoopRunning = false;
        }
    }
}
