/*
 * Supplies the update library's file downloader with HttpClients that carry the configured
 * User-Agent header, leaving the rest of the download behavior to the base class.
 */
using System.Net.Http;

using NetSparkleUpdater.Downloaders;

namespace Daltetia.Updates
{
    internal class DaltetiaSparkleUpdateDownloader : WebClientFileDownloader
    {
        private readonly string _userAgentString;

        public DaltetiaSparkleUpdateDownloader(string userAgentString)
        {
            _userAgentString = userAgentString;
        }

        protected override HttpClient CreateHttpClient()
        {
            return CreateHttpClient(null);
        }

        protected override HttpClient CreateHttpClient(HttpClientHandler handler)
        {
            // Both overloads end here, so the header is added whether or not the base passes a
            // handler; a null handler gives a client with default handling.
            HttpClient client = handler != null ? new HttpClient(handler) : new HttpClient();
            if (!string.IsNullOrEmpty(_userAgentString)) client.DefaultRequestHeaders.Add("User-Agent", _userAgentString);
            return client;
        }
    }
}
