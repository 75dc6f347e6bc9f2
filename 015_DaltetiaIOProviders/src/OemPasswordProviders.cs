/*
 * Reads and writes an OEM password over a Garsanix endpoint. The fetch provider subscribes to
 * binary replies, requests the state of object 1, method 9, and on the first matching reply
 * unsubscribes and decodes the blob into a string, which it raises through PasswordReceived. The
 * write provider sends the password as ASCII bytes to that same object and method. Both do nothing
 * when the connection is not an endpoint.
 */
using Daltetia.Data;
using System;
using System.ComponentModel.Composition;
using System.Text;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IOemPasswordFetchProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OemPasswordFetchProvider : IOemPasswordFetchProvider, IDisposable
    {
        private IGarsanixEndpoint _endpoint;

        private bool _isDisposed;

        public event EventHandler<OemPasswordReceivedEventArgs> PasswordReceived;

        /// <summary>
        /// A connection that is not an IGarsanixEndpoint is ignored silently, and PasswordReceived
        /// never fires.
        /// </summary>
        public void Fetch(IConnection connection)
        {
            this._endpoint = connection as IGarsanixEndpoint;
            if (this._endpoint == null)
                return;

            // The handler is attached before the request is sent, so a reply that arrives straight
            // away still reaches it.
            this._endpoint.BlobMessageReceived += OnBlobReceived;
            this._endpoint.FetchState(1u, 9u, 63u, 0);
        }

        private void OnBlobReceived(object sender, GarsanixBinaryMessageEventArgs e)
        {
            if (e.ObjectNumber == 1u && e.MethodNumber == 9u)
            {
                // Unsubscribing on the first reply for object 1, method 9 means later replies are
                // ignored; replies for any other object or method leave the subscription in place.
                this._endpoint.BlobMessageReceived -= OnBlobReceived;
                InboundBindingBinaryString binding = new InboundBindingBinaryString()
                {
                    ReceiveConvertedValue =
                        new StringValueArrivedDelegate((raw, password) =>
                        {
                            // The handler is copied to a local before the null check, so an
                            // unsubscribe between the check and the call cannot leave a null
                            // delegate to invoke.
                            EventHandler<OemPasswordReceivedEventArgs> eventHandler = this.PasswordReceived;
                            if (eventHandler == null)
                                return;
                            eventHandler(this, new OemPasswordReceivedEventArgs(password));
                        })
                };
                binding.Parse(e);
            }
        }

        public void Dispose()
        {
            // Dispose can be called more than once; only the first call detaches the reply
            // handler.
            if (this._isDisposed)
                return;
            if (this._endpoint != null)
                this._endpoint.BlobMessageReceived -= OnBlobReceived;
            this._isDisposed = true;
        }
    }

    [Export(typeof(IOemPasswordWriteProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OemPasswordWriteProvider : IOemPasswordWriteProvider
    {
        public void Write(IConnection connection, string password)
        {
            IGarsanixEndpoint garsanixEndpoint = connection as IGarsanixEndpoint;
            if (garsanixEndpoint == null)
                return;
            // A null password is sent as an empty byte array, and characters outside ASCII become
            // '?' under this encoding.
            byte[] bytes = Encoding.ASCII.GetBytes(password ?? "");
            garsanixEndpoint.SetState(1u, 9u, (ushort) 0, bytes);
        }
    }
}
