using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    [Export(typeof(ParamterizedOpenUrlCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ParamterizedOpenUrlCommand : ICommand
    {
        #region Interfaces

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;


        public void Execute(object parameter) => OpenUrl(parameter);
        #endregion

        public void OpenUrl(object parameter)
        {
            // Declared outside the try so the catch can fall back to the validated URL.
            string url = string.Empty;
            try {
                if (parameter is string) {
                    string raw = (string)parameter;

                    if (string.IsNullOrWhiteSpace(raw)) {
                        return;
                    }

                    // We should allow for ommited schemes: e.g. www.example.com
                    UriBuilder uriBuilder = new UriBuilder(raw);
                    // Only http and https results are opened. Any other scheme is dropped without
                    // error.
                    bool validUri = Uri.TryCreate(uriBuilder.Uri.ToString(), UriKind.Absolute, out Uri uriResult)
                         && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

                    if (validUri) {
                        url = uriResult.ToString();
                        Process.Start(url);
                    }
                }
            } catch {
                // A non-string, blank or rejected parameter leaves url empty and ends here.
                if (string.IsNullOrWhiteSpace(url)) {
                    return;
                }

                // Reached when launching throws. The validated URL goes to the platform's
                // opener, and on any other platform nothing happens.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                } else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                    Process.Start("xdg-open", url);
                } else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                    Process.Start("open", url);
                } else {
                }
            }
        }
    }

}
