// Stand-in for NetSparkleUpdater 2.x (not served by NuGet here): the interfaces the updater takes.
using System.Text;

namespace NetSparkleUpdater.Interfaces
{
    public interface ILogger
    {
        void PrintMessage(string message, params object[] arguments);
    }

    /// <summary>Fetches the update feed.</summary>
    public interface IAppCastDataDownloader
    {
        /// <summary>The feed text, or an empty string when it cannot be had.</summary>
        string DownloadAndGetAppCastData(string url);

        Encoding GetAppCastEncoding();
    }

    /// <summary>Downloads installers; the stand-in updater never asks it to.</summary>
    public interface IUpdateDownloader
    {
    }

    /// <summary>Checks the signatures of feeds and downloads; the stand-in updater never asks it to.</summary>
    public interface ISignatureVerifier
    {
    }

    /// <summary>Makes the updater's windows; the stand-in updater shows none.</summary>
    public interface IUIFactory
    {
    }
}
