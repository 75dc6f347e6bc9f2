// Stand-in for NetSparkleUpdater 2.x (not served by NuGet here): never reaches the network; a check finds no update, the loop only records that it started.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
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
    /// The update checker. This stand-in holds its settings and runs a local installer when asked, but it
    /// reads no feed and downloads nothing: a check reports <see cref="UpdateStatus.UpdateNotAvailable"/>,
    /// so the download events are never raised.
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

        /// <summary>Records that the background check loop was started; no check runs from it.</summary>
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck)
        {
            IsUpdateLoopRunning = true;
            LogWriter?.PrintMessage("Update loop started (stand-in: no feed is read)");
        }

        /// <summary>Reports that no update is available; the feed is not read.</summary>
        public Task<UpdateInfo> CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions = false)
        {
            LogWriter?.PrintMessage("Update check at user request: {0} not read (stand-in), no update available", AppCastUrl);
            return Task.FromResult(new UpdateInfo(UpdateStatus.UpdateNotAvailable));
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
