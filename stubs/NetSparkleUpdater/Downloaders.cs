// Stand-in for NetSparkleUpdater 2.x (not served by NuGet here): downloader bases whose HTTP clients callers can replace; the stand-in updater fetches the appcast through the second and downloads no installer.
using System;
using System.Net.Http;
using System.Text;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.Downloaders
{
    /// <summary>Downloads installers with an <see cref="HttpClient"/> that subclasses may build.</summary>
    public class WebClientFileDownloader : IUpdateDownloader
    {
        protected virtual HttpClient CreateHttpClient() => CreateHttpClient(null);

        protected virtual HttpClient CreateHttpClient(HttpClientHandler handler) =>
            handler != null ? new HttpClient(handler) : new HttpClient();
    }

    /// <summary>Fetches the update feed with an <see cref="HttpClient"/> that subclasses may build.</summary>
    public class WebRequestAppCastDataDownloader : IAppCastDataDownloader
    {
        public string DownloadAndGetAppCastData(string url)
        {
            try
            {
                using (var client = CreateHttpClient())
                {
                    return client.GetStringAsync(url).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public Encoding GetAppCastEncoding() => Encoding.UTF8;

        protected virtual HttpClient CreateHttpClient() => CreateHttpClient(null);

        protected virtual HttpClient CreateHttpClient(HttpClientHandler handler) =>
            handler != null ? new HttpClient(handler) : new HttpClient();
    }
}
