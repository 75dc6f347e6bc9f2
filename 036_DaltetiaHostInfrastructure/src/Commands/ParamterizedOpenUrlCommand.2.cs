/*
 * Opens an http or https address with the system's default handler. OpenUrl ignores non-string and
 * blank parameters, normalises the string through UriBuilder, and starts it directly only when the
 * result is an absolute http or https URI. If any step throws, the catch block retries with the
 * last value stored in navigateUri, using shell execute on Windows, xdg-open on Linux and open on
 * macOS, and does nothing on other platforms.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    [Export(typeof(ParamterizedOpenUrlCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ParamterizedOpenUrlCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public void Execute(object parameter)
        {
            this.OpenUrl(parameter);
        }
        /// <summary>
        /// https://github.com/dotnet/corefx/issues/10361
        /// </summary>
        /// <param name="parameter"></param>
        public void OpenUrl(object parameter)
        {
            string navigateUri = string.Empty;
            try
            {
                if (parameter is string)
                {
                    navigateUri = (string)parameter;
                    if (String.IsNullOrWhiteSpace(navigateUri)) return;

                    // UriBuilder supplies http when the string has no scheme, so a bare host name
                    // still passes the scheme check below; a string it cannot parse throws into
                    // the fallback with navigateUri still holding the raw input.
                    var uriHandler = new UriBuilder(navigateUri);
                    bool uriResult = Uri.TryCreate(uriHandler.Uri.ToString(), UriKind.Absolute, out Uri parsedUri)
                        && (parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps);

                    if (uriResult)
                    {
                        // Stored before the start so that, if Process.Start throws, the fallback
                        // retries with the normalised form rather than the raw input.
                        navigateUri = parsedUri.ToString();
                        // This overload does not use shell execute on .NET Core, where starting a
                        // URL this way throws and the platform-specific fallback runs instead.
                        Process.Start(parsedUri.ToString());
                    }
                }
            }
            catch
            {
                // The stored value is validated again here because it may still be the raw input
                // that failed to parse above.
                if (String.IsNullOrWhiteSpace(navigateUri)) return;
                if (!Uri.TryCreate(navigateUri, UriKind.Absolute, out Uri fallbackUri)
                    || (fallbackUri.Scheme != Uri.UriSchemeHttp && fallbackUri.Scheme != Uri.UriSchemeHttps)) return;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    navigateUri = fallbackUri.AbsoluteUri;
                    Process.Start(new ProcessStartInfo(navigateUri)
                    {
                        UseShellExecute = true
                    });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", navigateUri);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", navigateUri);
                }
                else
                {
                }
            }
        }
    }
}
