/*
 * Runs an update check end to end over loopback. A one-shot HTTP listener on a free port serves an
 * appcast holding one item older and one newer than the updater library's assembly version. The
 * updater fetches it through the program's appcast downloader. The test then asserts that only the
 * newer item is reported as an update and that the request carried the downloader's user agent.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Daltetia.Updates;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.SignatureVerifiers;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J39 update check: the updater with 030's appcast downloader and the Host's user agent, joined as DaltetiaSparkleUpdater
    /// joins them (its own constructor needs WPF for the dialog icon), reading an appcast served on 127.0.0.1.
    /// </summary>
    public class UpdatesTests
    {
        [Fact]
        public async Task An_appcast_item_newer_than_the_running_program_is_reported_as_an_update_and_an_older_one_is_not()
        {
            // One major version above the library assembly's version, for example 2.x gives
            // "3.0.0", so it compares higher whatever the minor and build numbers are.
            var newer = new Version(typeof(SparkleUpdater).Assembly.GetName().Version.Major + 1, 0, 0).ToString();
            var appcast = $@"<rss version=""2.0"" xmlns:sparkle=""http://www.andymatuschak.org/xml-namespaces/sparkle""><channel>
<item><title>Older</title><enclosure url=""http://127.0.0.1/old.msi"" sparkle:version=""0.1.0"" /></item>
<item><title>Newer</title><enclosure url=""http://127.0.0.1/new.msi"" sparkle:version=""{newer}"" /></item>
</channel></rss>";
            // Starting a listener on port 0 lets the operating system pick a free port, which is
            // read and released so that HttpListener can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                string agent = null;
                // The server task answers exactly one request and records its user agent;
                // GetContext blocks until the updater connects.
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    agent = context.Request.UserAgent;
                    var bytes = Encoding.UTF8.GetBytes(appcast);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                // The program's downloader replaces the library's default one, which is what puts
                // "Daltetia.Host" in the request's user agent.
                var updater = new SparkleUpdater($"http://127.0.0.1:{port}/appcast.xml",
                    new Ed25519Checker(SecurityMode.Strict, null, "NetSparkle_Ed25519.pub", false, 26214400))
                {
                    AppCastDataDownloader = new DaltetiaSparkleAppCastDownloader("Daltetia.Host")
                };

                var info = await updater.CheckForUpdatesAtUserRequest(true);

                Assert.Equal(UpdateStatus.UpdateAvailable, info.Status);
                // Single confirms the older item was dropped from the updates rather than merely
                // listed after the newer one.
                var update = info.Updates.Single();
                Assert.Equal(newer, update.Version);
                Assert.Equal("http://127.0.0.1/new.msi", update.DownloadLink);
                // Awaiting the server task ensures the agent written on the server thread is set
                // before it is compared, and surfaces any exception raised while serving.
                await serve;
                Assert.Equal("Daltetia.Host", agent);
            }
        }
    }
}
