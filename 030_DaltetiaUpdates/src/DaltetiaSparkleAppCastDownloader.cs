/*
 * Fetches the app cast text for the update library over HTTP, adding the configured User-Agent
 * header when one is set. Each download creates and disposes its own HttpClient and blocks until
 * the body arrives. On any exception it logs the whole message chain and returns an empty string
 * instead of throwing. The returned text is declared as UTF-8.
 */
using System;
using System.Net.Http;
using System.Text;

using NetSparkleUpdater.Interfaces;

namespace Daltetia.Updates
{
    internal class DaltetiaSparkleAppCastDownloader : IAppCastDataDownloader
    {
        private readonly string _userAgentString;
        private readonly ILogger _logger;

        public DaltetiaSparkleAppCastDownloader(string userAgentString, ILogger logger)
        {
            _userAgentString = userAgentString;
            _logger = logger;
        }

        public string DownloadAndGetAppCastData(string url)
        {
            try
            {
                using (HttpClient httpClient = CreateHttpClient())
                {
                    // Blocks the caller on the async request; a non-success status or network
                    // failure surfaces as an exception and lands in the catch below.
                    return httpClient.GetStringAsync(url).GetAwaiter().GetResult();
                }
            }
            catch (Exception exception)
            {
                // The logger may be null, in which case the failure is swallowed silently and only
                // the empty result remains.
                _logger?.PrintMessage("Error downloading app cast from {0}: {1}", url, DescribeFailure(exception));
                return string.Empty;
            }
        }

        public Encoding GetAppCastEncoding()
        {
            return Encoding.UTF8;
        }

        private HttpClient CreateHttpClient()
        {
            HttpClient httpClient = new HttpClient();
            if (!string.IsNullOrEmpty(_userAgentString)) httpClient.DefaultRequestHeaders.Add("User-Agent", _userAgentString);
            return httpClient;
        }

        private static string DescribeFailure(Exception exception)
        {
            string result = exception.Message;
            // Messages are joined outermost first, e.g. an outer "A" wrapping an inner "B" gives
            // "A -> B".
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                result += " -> " + inner.Message;
            }

            return result;
        }
    }
}
