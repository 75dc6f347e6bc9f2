using System.Net.Http;
using NetSparkleUpdater.Downloaders;
using NetSparkleUpdater.Interfaces;

namespace Daltetia.Updates
{
    /// <summary>
    /// Extends <see cref="WebClientFileDownloader"/> to ensure the netsparkle update is downloaded with
    /// the Daltetia user agent
    /// </summary>
    internal class DaltetiaSparkleUpdateDownloader : WebClientFileDownloader
    {
        private readonly string _userAgentString;

        /// <summary>
        /// Initialises a new instance of the <see cref="DaltetiaSparkleUpdateDownloader"/> class.
        /// </summary>
        /// <param name="userAgentString">
        /// The agent string to use.
        /// </param>
        public DaltetiaSparkleUpdateDownloader(string userAgentString)
        {
            _userAgentString = userAgentString;
        }

        /// <inheritdoc/>
        protected override HttpClient CreateHttpClient() => CreateHttpClient(null);

        /// <inheritdoc/>
        protected override HttpClient CreateHttpClient(HttpClientHandler handler)
        {
            // A handler, when given, is used so its proxy, certificate or other settings apply;
            // otherwise a default client is built.
            HttpClient client = handler != null ? new HttpClient(handler) : new HttpClient();

            // A null or empty agent string leaves the header unset, so requests go out with the
            // client's default user agent.
            if (!string.IsNullOrEmpty(_userAgentString))
                client.DefaultRequestHeaders.Add("User-Agent", _userAgentString);

            return client;
        }
    }
}
