/*
 * Asks a device connection for its password value and raises PasswordReceived when the matching
 * reply arrives. Fetch subscribes to the endpoint's blob messages before it calls FetchState, so
 * the reply cannot slip past. The handler waits for a message with object 1 and method 9,
 * unsubscribes, and parses the payload as a string; the parser's callback raises the event.
 * Connections that are not an IGarsanixEndpoint are ignored without an error.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IOemPasswordFetchProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OemPasswordFetchProvider : IOemPasswordFetchProvider, IDisposable
    {
        /// <summary>
        /// This is the endpoint of the latest Fetch call. OnBlobReceived and Dispose both
        /// unsubscribe from it.
        /// </summary>
        private IGarsanixEndpoint _endpoint;
        private bool _isDisposed;

        public event EventHandler<OemPasswordReceivedEventArgs> PasswordReceived;

        public void Fetch(IConnection connection)
        {
            _endpoint = connection as IGarsanixEndpoint;

            if (_endpoint == null)
                return;

            _endpoint.BlobMessageReceived += OnBlobReceived;

            // Fetch OEM password (Methodnumber = 9)
            _endpoint.FetchState(1, 9, 63, 0);
        }

        private void OnBlobReceived(object sender, GarsanixBinaryMessageEventArgs e)
        {
            // Replies for other object or method numbers pass through untouched, and the
            // subscription stays in place.
            if (e.ObjectNumber == 1 && e.MethodNumber == 9)
            {
                // Unsubscribing before parsing means only the first matching reply is turned into
                // an event.
                _endpoint.BlobMessageReceived -= OnBlobReceived;

                var parser = new InboundBindingBinaryString
                {
                    ReceiveConvertedValue = (raw, password) =>
                    {
                        // Copying the delegate to a local keeps a subscriber removed on another
                        // thread from causing a null call between the check and the call.
                        var handler = PasswordReceived;
                        if (handler != null)
                        {
                            handler(this, new OemPasswordReceivedEventArgs(password));
                        }
                    }
                };

                parser.Parse(e);
            }
        }

        public void Dispose()
        {
            // Dispose is idempotent, and it unhooks a subscription that is still waiting for a
            // reply.
            if (!_isDisposed)
            {
                if (_endpoint != null)
                    _endpoint.BlobMessageReceived -= OnBlobReceived;

                _isDisposed = true;
            }
        }
    }
}
