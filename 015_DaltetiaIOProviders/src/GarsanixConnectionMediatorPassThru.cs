/*
 * Mediates between a device endpoint and a set of parsed data bindings: outbound bindings'
 * submitted messages are written to the endpoint, and inbound endpoint messages are routed by
 * formatted key to inbound bindings, with every step recorded in a traffic journal. The Attach
 * overloads must supply bindings, journal, endpoint and connection before StartInbound or
 * StartOutbound subscribes anything. A one-shot delegate inspects the first unrouted object 1,
 * method 9 blob for an OEM device password. It authenticates that password through a fresh
 * provider export, fills in the connection's device info and raises Authenticated or
 * Unauthenticated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// NonShared creation means MEF builds a separate mediator for each import, so the subscription
    /// flags and routing tables belong to one connection.
    /// </summary>
    [Export("conn.mediator.pass.thru", typeof(IGarsanixConnectionMediator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GarsanixConnectionMediatorPassThru : IDisposable, IGarsanixConnectionMediator, IOemAuthentication
    {
        /// <summary>
        /// Guards only adding and removing handlers on the two authentication events; raising them
        /// is not done under this lock.
        /// </summary>
        object _padlock;

        event EventHandler _authenticated;
        event EventHandler _unAuthenticated;

        public event EventHandler Authenticated
        {
            add { lock (_padlock) _authenticated += value; }
            remove { lock (_padlock) _authenticated -= value; }
        }

        public event EventHandler Unauthenticated
        {
            add { lock (_padlock) _unAuthenticated += value; }
            remove { lock (_padlock) _unAuthenticated -= value; }
        }

        ExportLifetimeContext<IRoutingKeyFormatter> _keyFormatterLtc;
        IRoutingKeyFormatter _keyFormatter;
        ExportFactory<Security.OemPasswordAutenticationProvider> _oemPasswordAuthProviderFactory;
        Branding.IOemBrandingInfoProvider _oemBrandingProvider;
        Prism.Events.IEventAggregator _eva;
        ExportFactory<Daltetia.Diagnostics.IAppendDeviceInfoToExceptionDataProvider> _infoAppenderFactory;
        IGarsanixEndpoint _endpoint;
        IConnection _connection;
        GarsanixTrafficJournal _journal;
        List<Data.IOutboundBlobBinding> _outboundBlobBindings;
        List<Data.IOutboundScalarBinding> _outboundScalarBindings;
        Dictionary<string, Data.IInboundBlobBinding> _inboundBlobRoutes;
        Dictionary<string, Data.IInboundScalarBinding> _inboundScalarRoutes;
        /// <summary>
        /// The two listening flags make the Start and Stop methods idempotent, so repeated calls
        /// neither double-subscribe nor unsubscribe twice.
        /// </summary>
        bool _isDisposed, _listeningOutbound, _listeningInbound;

        [ImportingConstructor]
        public GarsanixConnectionMediatorPassThru(
            [Import("layer.zero.key.formatter")] ExportFactory<IRoutingKeyFormatter> keyFormatterFactory,
            ExportFactory<Security.OemPasswordAutenticationProvider> oemPasswordAuthProviderFactory,
            Branding.IOemBrandingInfoProvider oemBrandingProvider,
            Prism.Events.IEventAggregator eva,
            ExportFactory<Daltetia.Diagnostics.IAppendDeviceInfoToExceptionDataProvider> infoAppenderFactory)
        {
            _padlock = new object();
            // The formatter export is created once and held for the mediator's lifetime; its
            // lifetime context is disposed in Dispose(bool).
            _keyFormatterLtc = keyFormatterFactory.CreateExport();
            _keyFormatter = _keyFormatterLtc.Value;
            // These factories are kept rather than resolved, so each authentication attempt or
            // failure report creates and disposes its own short-lived export.
            _oemPasswordAuthProviderFactory = oemPasswordAuthProviderFactory;
            _oemBrandingProvider = oemBrandingProvider;
            _eva = eva;
            _infoAppenderFactory = infoAppenderFactory;
        }

        /// <summary>
        /// Si'un radiotelefono e' configurato per l'autenticazione 
        /// con OEM password e non e' autenticato 
        /// allora il primo messaggio arrivato viene esaminato per 
        /// verificare se contiene la password. La password viene 
        /// quindi verificata contro la base di dati delle password noto.
        /// </summary>
        public void ObservePassword()
        {
            // Re-arms the password check so the next unrouted object 1, method 9 blob is examined
            // again.
            CheckForDevPassword0 = CheckMsgForDevPassword0;
        }

        /// <summary>
        /// Called for every unrouted layer-0 blob; it points either to CheckMsgForDevPassword0
        /// (armed) or to the no-op IgnoreCheckForDevPassword0 (disarmed).
        /// </summary>
        Action<Data.GarsanixBinaryMessageEventArgs> CheckForDevPassword0;

        void IgnoreCheckForDevPassword0(Data.GarsanixBinaryMessageEventArgs p) { }

        void CheckMsgForDevPassword0(Data.GarsanixBinaryMessageEventArgs p)
        {
            if (p.ObjectNumber == 1 && p.MethodNumber == 9)
            {
                // Disarming happens before parsing, so only this one message is checked even if
                // parsing or authentication throws or a later password message arrives.
                CheckForDevPassword0 = IgnoreCheckForDevPassword0;
                // The binary-string binding converts the blob payload and passes both the raw
                // bytes and the decoded string to AuthenticateDevicePassword0.
                Data.InboundBindingBinaryString b = new Data.InboundBindingBinaryString() { ReceiveConvertedValue = AuthenticateDevicePassword0 };
                b.Parse(p);
            }

        }

        void AuthenticateDevicePassword0(byte[] dontcare, string password)
        {
            // An empty, null or whitespace-only password is reported as a security exception and
            // treated as a failed authentication without consulting the provider.
            if (string.IsNullOrWhiteSpace(password))
            {
                SecurityException sx = new SecurityException(Properties.Resources.DevicePasswordEmptyExMsg);
                // Only lengths and a null flag go into the exception data, so the log never holds
                // the password text itself.
                sx.Data["PayloadLength"] = (dontcare?.Length ?? 0).ToString();
                sx.Data["PasswordIsNull"] = (password == null).ToString();
                sx.Data["PasswordLength"] = (password?.Length ?? 0).ToString();
                _eva.GetEvent<Daltetia.Diagnostics.InsertExceptionEvent>().Publish(new Daltetia.Diagnostics.LogExceptionInfo()
                {
                    Title = Properties.Resources.DevicePasswordEmptyExMsg,
                    ExceptionMessage = Properties.Resources.String30,
                    Exception = sx,
                });
                _unAuthenticated?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                using (var ltc = _oemPasswordAuthProviderFactory.CreateExport())
                {
                    using (SecureString ss = new SecureString())
                    {
                        // Normalizes before checking: for example "ab\0\0 " loses its NUL
                        // characters to give "ab ", is trimmed to "ab" and upper-cased to "AB".
                        string trimmedPassword = password.Replace("\0", string.Empty).Trim().ToUpper();
                        trimmedPassword.ToList().ForEach(ss.AppendChar);
                        // Requires that Attach(endpoint, connection) has run and that the
                        // connection's DeviceInfo is a DeviceInfo instance, since the cast and
                        // later writes depend on it.
                        DeviceInfo devinfo = (DeviceInfo)_connection.DeviceInfo;
                        // The provider also returns the matching brand id through brandId, which
                        // is used below only when authentication succeeded.
                        devinfo.IsAuthenticated = ltc.Value.Authenticate(ss, out string brandId);
                        if (!devinfo.IsAuthenticated)
                        {
                            SecurityException sx = new SecurityException(Properties.Resources.UnknownOEMPasswordExMsg);
                            sx.Data["PasswordLength"] = trimmedPassword.Length.ToString();
                            sx.Data["UntrimmedPasswordLength"] = password.Length.ToString();
                            sx.Data["KnownOemPasswordCount"] = ltc.Value.CandidateCount.ToString();
                            // The appender export lives only for this single call, adding device
                            // details to the exception before it is published.
                            using (ExportLifetimeContext<Daltetia.Diagnostics.IAppendDeviceInfoToExceptionDataProvider> ltcApp = _infoAppenderFactory.CreateExport())
                                ltcApp.Value.Append(_connection.DeviceInfo, sx, "device");
                            _eva.GetEvent<Daltetia.Diagnostics.InsertExceptionEvent>().Publish(new Daltetia.Diagnostics.LogExceptionInfo()
                            {
                                Title = Properties.Resources.UnknownOEMPasswordExMsg,
                                ExceptionMessage = Properties.Resources.String30,
                                Exception = sx,
                            });
                        }

                        // Brand fields are reset to the unknown value on every attempt, so a
                        // failed attempt clears any brand left by an earlier success.
                        devinfo.OemBrandId = Properties.Resources.UnknownBrand;
                        devinfo.OemBrandName = Properties.Resources.UnknownBrand;

                        if (_connection.DeviceInfo.IsAuthenticated)
                        {
                            // Picks the brand whose Id equals the id returned by the provider,
                            // then copies its id and name into device info.
                            Branding.IOemInfo brand = _oemBrandingProvider.Fetch().First(i => i.Id == brandId);
                            devinfo.OemBrandId = brandId;
                            devinfo.OemBrandName = brand.OemName;
                            // A model name already present is kept; otherwise it is looked up by
                            // model number in the brand's supported models and left unchanged when
                            // no model matches.
                            if (string.IsNullOrWhiteSpace(_connection.DeviceInfo.OemModelName))
                            {
                                Branding.ISupportedDeviceModel model = brand
                                      .SupportedModels
                                      .FirstOrDefault(
                                          i => i.ModelNumber == _connection.DeviceInfo.ModelNo);
                                if (model != null)
                                    devinfo.OemModelName = model.ModelName;
                            }
                            _authenticated?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            _unAuthenticated?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        public void Attach(BindingsParserResult bindings)
        {
            _outboundBlobBindings = bindings.OutboundBlobBindings;
            _outboundScalarBindings = bindings.OutboundScalarBindings;
            _inboundBlobRoutes = bindings.InboundBlobRoutes;
            _inboundScalarRoutes = bindings.InboundScalarRoutes;
            // Replacing the bindings also re-arms the password check, so each new binding set gets
            // one fresh password inspection.
            CheckForDevPassword0 = CheckMsgForDevPassword0;
        }

        [System.Diagnostics.DebuggerStepThrough]
        void Outbound_scalarChanged(object sender, Data.GarsanixScalarMessageEventArgs e)
        {
            // Scalar messages carry a TypeId that blob messages lack, so the two handlers call
            // different SetState overloads.
            _endpoint.SetState(e.ObjectNumber, e.MethodNumber, e.TypeId, e.LayerNumber, e.Payload);
            _journal.LogSentMessage(e);
            Console.WriteLine(string.Format(Properties.Resources.SOutConsoleMsg, e.ObjectNumber, e.MethodNumber, e.LayerNumber, e.Payload));
        }

        [System.Diagnostics.DebuggerStepThrough]
        void Outbound_blobChanged(object sender, Data.GarsanixBinaryMessageEventArgs e)
        {
            _endpoint.SetState(e.ObjectNumber, e.MethodNumber, e.LayerNumber, e.Payload);
            _journal.LogSentMessage(e);
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void Endpoint_ScalarMessageReceived(object sender, Data.GarsanixScalarMessageEventArgs e)
        {
            // Only layer 0 is routed; messages on other layers are dropped without being journaled
            // as routed or unrouted.
            if (e.LayerNumber != 0)
                return;
            // The formatter turns object, method and related fields into the string key used by
            // the inbound route dictionaries; a missing key means no binding listens for that
            // message.
            string key = _keyFormatter.Format(e);
            if (_inboundScalarRoutes.TryGetValue(key, out Data.IInboundScalarBinding binding))
            {
                binding.Parse(e);
                _journal.LogRouted(e);
            }
            else
            {
                _journal.LogUnrouted(e);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void Endpoint_BlobMessageReceived(object sender, Data.GarsanixBinaryMessageEventArgs e)
        {
            if (e.LayerNumber != 0)
                return;
            string key = _keyFormatter.Format(e);
            if (_inboundBlobRoutes.TryGetValue(key, out Data.IInboundBlobBinding binding))
            {
                binding.Parse(e);
                _journal.LogRouted(e);
            }
            else
            {
                // The password reply can reach the check only through this unrouted path, so an
                // inbound blob route registered for its key would keep it from ever being
                // inspected.
                CheckForDevPassword0(e);
                _journal.LogUnrouted(e);
            }
        }

        public void Attach(GarsanixTrafficJournal journal)
        {
            _journal = journal;
        }

        public void Attach(IGarsanixEndpoint endpoint, IConnection connection)
        {
            // Stopping first detaches handlers from the previous endpoint and bindings, so a
            // replaced endpoint does not keep calling this mediator.
            if (_endpoint != null)
            {
                StopInbound();
                StopOutbound();
            }
            _endpoint = endpoint;
            _connection = connection;
        }

        public void StopOutbound()
        {
            if (!_listeningOutbound)
                return;
            // The flag check above ensures these lists were already subscribed, which assumes
            // Attach(bindings) has not replaced them since StartOutbound.
            _outboundBlobBindings.ForEach(b => b.SubmitMessage -= Outbound_blobChanged);
            _outboundScalarBindings.ForEach(b => b.SubmitMessage -= Outbound_scalarChanged);
            _listeningOutbound = false;
        }

        public void StartOutbound()
        {
            if (_listeningOutbound)
                return;
            // Needs Attach(bindings) and Attach(endpoint, connection) first, since both the lists
            // and the endpoint are dereferenced here.
            _outboundBlobBindings.ForEach(b => { b.SubmitMessage += Outbound_blobChanged; });
            _outboundScalarBindings.ForEach(b => { b.SubmitMessage += Outbound_scalarChanged; });
            _listeningOutbound = true;

            // Requesting object 1, method 9 right after subscribing makes the device send the
            // message that the armed password check looks for.
            _endpoint.FetchState(1, 9, 63, 0); // Fetch DevPassword
        }

        public void StartInbound()
        {
            if (_listeningInbound)
                return;
            // Incoming messages are routed only from this point on, so bindings must already be
            // attached when StartInbound runs.
            _endpoint.BlobMessageReceived += Endpoint_BlobMessageReceived;
            _endpoint.ScalarMessageReceived += Endpoint_ScalarMessageReceived;
            _listeningInbound = true;
        }

        public void StopInbound()
        {
            if (!_listeningInbound)
                return;
            _endpoint.BlobMessageReceived -= Endpoint_BlobMessageReceived;
            _endpoint.ScalarMessageReceived -= Endpoint_ScalarMessageReceived;
            _listeningInbound = false;
        }

        /// <summary>
        /// Detaches all four handler sets whatever the listening flags say, then releases the
        /// formatter export; _isDisposed makes a second call do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _endpoint.BlobMessageReceived -= Endpoint_BlobMessageReceived;
                    _endpoint.ScalarMessageReceived -= Endpoint_ScalarMessageReceived;
                    _outboundBlobBindings.ForEach(b => b.SubmitMessage -= Outbound_blobChanged);
                    _outboundScalarBindings.ForEach(b => b.SubmitMessage -= Outbound_scalarChanged);
                    _keyFormatterLtc.Dispose();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Non cambiare questo codice. Inserisci il codice di pulizia in 'Dispose(bool disposing)'
            Dispose(disposing: true);
            // The class has no finalizer, so this call only follows the standard dispose pattern.
            GC.SuppressFinalize(this);
        }
    }
}
