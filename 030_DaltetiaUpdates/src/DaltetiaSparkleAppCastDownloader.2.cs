using System.Net.Http;
using NetSparkleUpdater.Downloaders;

namespace Daltetia.Updates
{
    /// <summary>
    /// Our daltetia handling for http app casts with the Daltetia useragent string
    /// </summary>
    internal class DaltetiaSparkleAppCastDownloader : WebRequestAppCastDataDownloader
    {
        private readonly string _userAgentString;

        /// <summary>
        /// Initialises a new instance of the <see cref="DaltetiaSparkleAppCastDownloader"/> class.
        /// </summary>
        /// <param name="userAgentString">
        /// The agent string to use.
        /// </param>
        public DaltetiaSparkleAppCastDownloader(string userAgentString)
        {
            _userAgentString = userAgentString;
        }

        /// <inheritdoc/>
        protected override HttpClient CreateHttpClient() => CreateHttpClient(null);

        /// <inheritdoc/>
        protected override HttpClient CreateHttpClient(HttpClientHandler handler)
        {
            // Uses the supplied handler when there is one so its settings are kept; otherwise a
            // plain client is created.
            HttpClient client = handler != null ? new HttpClient(handler) : new HttpClient();

            // When no agent string is configured the header is skipped rather than added empty.
            if (!string.IsNullOrEmpty(_userAgentString))
                client.DefaultRequestHeaders.Add("User-Agent", _userAgentString);

            return client;
        }
    }
}
