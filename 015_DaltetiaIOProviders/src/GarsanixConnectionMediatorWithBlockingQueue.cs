/*
 * Routes messages between an endpoint and a set of parsed bindings in both directions. When an
 * outbound binding raises SubmitMessage, its state is pushed to the endpoint and journaled.
 * Inbound endpoint events only enqueue into two blocking queues. Two background tasks started by
 * StartInbound drain those queues, route layer-0 messages by a formatted key and journal each one
 * as routed or unrouted. The first unrouted blob for object 1, method 9 is read as a password,
 * authenticated, and used to set the device's brand and model. All three Attach calls must run
 * before StartInbound or StartOutbound, since those use the stored lists, routes and endpoint.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Configuration;
using Daltetia.Data;
using Daltetia.Security;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Non-shared creation gives each import its own instance, with its own queues and listening
    /// state.
    /// </summary>
    [Export("conn.mediator.block.q", typeof(IGarsanixConnectionMediator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GarsanixConnectionMediatorWithBlockingQueue
        : IDisposable, IGarsanixConnectionMediator
    {
        /// <summary>
        /// Stores references to the parser's lists and dictionaries, so routing and subscription
        /// see the same collections the parser built.
        /// </summary>
        public void Attach(BindingsParserResult bindings)
        {
            _outboundBlobBindings = bindings.OutboundBlobBindings;
            _outboundScalarBindings = bindings.OutboundScalarBindings;
            _inboundBlobRoutes = bindings.InboundBlobRoutes;
            _inboundScalarRoutes = bindings.InboundScalarRoutes;
            // Re-created on each call, which re-arms the one-time password check; it acts only on
            // an unrouted blob with object 1 and method 9.
            CheckForDevPassword0 = (GarsanixBinaryMessageEventArgs p) =>
            {
                if (p.ObjectNumber == 0x01 &&
                    p.MethodNumber == 0x09)
                {
                    // Swapped for a no-op before parsing, so only the first matching message is
                    // examined, even if parsing or authentication later throws.
                    CheckForDevPassword0 =
                        (GarsanixBinaryMessageEventArgs x) => {};

                    var bp = new InboundBindingBinaryString();
                    // Receives the decoded string; the first parameter is ignored.
                    bp.ReceiveConvertedValue = (dontCare, password) =>
                    {
                        string brandId;
                        var o = _oemPasswordAuthProviderFactory.CreateExport();
                        var sPassword = new System.Security.SecureString();
                        // Surrounding whitespace is trimmed, then each character is copied into
                        // the SecureString.
                        var stripped = password.Trim();
                        stripped.ToList().ForEach(sPassword.AppendChar);
                        // All writes go through the concrete DeviceInfo cast; any other
                        // implementation fails the cast here.
                        var di = (DeviceInfo) _connection.DeviceInfo;
                        di.IsAuthenticated = o.Value
                            .Authenticate(sPassword, out brandId);
                        // The brand is reset to unknown before the result is checked, so a failed
                        // attempt leaves no earlier brand behind.
                        di.OemBrandId = Properties.Resources.UnknownBrand;
                        di.OemBrandName = Properties.Resources.UnknownBrand;
                        if (_connection.DeviceInfo.IsAuthenticated)
                        {
                            // A brand id that the branding provider does not list leaves the
                            // unknown brand in place.
                            var brand = _oemBrandingProvider
                                .Fetch()
                                .FirstOrDefault(i => i.Id == brandId);
                            if (brand != null)
                            {
                            di.OemBrandId = brandId;
                            di.OemBrandName = brand.OemName;
                            // se non è in modalità service, sarà vuoto, e si
                            // recupera il nome del modello:
                            if (string.IsNullOrWhiteSpace(_connection.DeviceInfo.OemModelName))
                            {
                                // The model is looked up by the device's ModelNo in the brand's
                                // list; no match leaves the name blank.
                                var model = brand.SupportedModels
                                    .FirstOrDefault(i => i.ModelNumber == _connection.DeviceInfo.ModelNo);
                                if (model != null)
                                {
                                    di.OemModelName = model.ModelName;
                                }
                            }
                            }
                        }
                        // Releases the password copy and this check's provider export.
                        sPassword.Dispose();
                        o.Dispose();
                    };
                    bp.Parse(p);
                }
            };
        }

        private void Outbound_scalarChanged(object sender, GarsanixScalarMessageEventArgs e)
        {
            // Forwards object, method, type, layer and payload unchanged, then journals the
            // message and echoes it to the console; the blob handler below does the same without a
            // type id or console line.
            _endpoint.SetState(e.ObjectNumber, e.MethodNumber, e.TypeId,
                e.LayerNumber, e.Payload);
            _journal.LogSentMessage(e);
            Console.WriteLine(string.Format(Daltetia.IO.Providers.Properties.Resources.SOutConsoleMsg,
            e.ObjectNumber, e.MethodNumber, e.LayerNumber, e.Payload));
        }

        private void Outbound_blobChanged(object sender, GarsanixBinaryMessageEventArgs e)
        {
            _endpoint.SetState(e.ObjectNumber, e.MethodNumber, e.LayerNumber, e.Payload);
            _journal.LogSentMessage(e);
        }

        public void Attach(GarsanixTrafficJournal journal)
        {
            _journal = journal;
        }

        /// <summary>
        /// Replacing an endpoint first stops both directions, so handlers come off the old endpoint
        /// and bindings; afterwards both flags are false and the caller must start again.
        /// </summary>
        public void Attach(IGarsanixEndpoint endpoint, IConnection connection)
        {
            if (_endpoint != null) // Detach
            {
                StopInbound();
                StopOutbound();
            }
            _endpoint = endpoint;
            _connection = connection;
        }

        private void Endpoint_ScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e)
        {
            // Only enqueues, so the thread raising the event returns at once and routing runs on
            // the consumer task.
            _receivedScalars.Add(e);
        }

        private void Endpoint_BlobMessageReceived(object sender, GarsanixBinaryMessageEventArgs e)
        {
            _receivedBinaries.Add(e);
        }

        /// <summary>
        /// Inbound-0: here is checked if a service password has been
        /// provided by the other end.
        /// </summary>
        Action<GarsanixBinaryMessageEventArgs> CheckForDevPassword0;

        /// <summary>
        /// Runs on a background task until the token from StartInbound is cancelled; cancellation
        /// ends the blocking enumeration with OperationCanceledException, which is swallowed so the
        /// task finishes quietly.
        /// </summary>
        private void ConsumeScalars()
        {
            try
            {
                // Tells StartInbound that this loop is about to begin consuming.
                _consumeScalarsStarted.Set();
                foreach (var item in _receivedScalars.GetConsumingEnumerable(
                    _stopconsumers.Token))
                {
                    // Once the queue is marked complete for adding, the loop stops even if items
                    // remain.
                    if (_receivedScalars.IsAddingCompleted)
                    {
                        break;
                    }
                    // Only layer 0 is routed; other layers are discarded without a journal entry.
                    if (item.LayerNumber != 0)
                    {
                        // Dropped.
                    }
                    else
                    {
                        // formatter will use O, M, L and T to build key:
                        var key = _keyFormatter.Format(item);
                        IInboundScalarBinding binding;
                        // A key hit hands the message to its binding; a miss is only journaled.
                        if (_inboundScalarRoutes.TryGetValue(key, out binding))
                        {
                            // O+M and T combinations have a known mapping
                            binding.Parse(item);
                            _journal.LogRouted(item);
                        }
                        else
                        {
                            // Can be inbound-0; we ignore that, in production:
                            _journal.LogUnrouted(item);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void ConsumeBinaries()
        {
            try
            {
                _consumeBinariesStarted.Set();
                foreach (var item in _receivedBinaries.GetConsumingEnumerable(
                    _stopconsumers.Token))
                {
                    if (_receivedBinaries.IsAddingCompleted)
                    {
                        break;
                    }
                    if (item.LayerNumber != 0)
                    {
                        // Dropped.
                    }
                    else
                    {
                        // formatter will use O, M, L and T to build key:
                        var key = _keyFormatter.Format(item);
                        IInboundBlobBinding binding;
                        // On a miss, the blob is first offered to the password check and is then
                        // still journaled as unrouted.
                        if (_inboundBlobRoutes.TryGetValue(key, out binding))
                        {
                            // O+M and T combinations have a known mapping
                            binding.Parse(item);
                            _journal.LogRouted(item);
                        }
                        else
                        {
                            // Can be inbound-0 for password:
                            CheckForDevPassword0(item);
                            // track what is not known to still be useful.
                            _journal.LogUnrouted(item);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void StopOutbound()
        {
            // The flag makes stop and start idempotent, so handlers are never added twice and a
            // message is not sent twice.
            if (!_listeningOutbound)
            {
                return;
            }
            _outboundBlobBindings.ForEach(
                b => b.SubmitMessage -= Outbound_blobChanged);
            _outboundScalarBindings.ForEach(
                b => b.SubmitMessage -= Outbound_scalarChanged);
            _listeningOutbound = false;
        }

        public void StartOutbound()
        {
            if (_listeningOutbound)
            {
                return;
            }
            _outboundBlobBindings.ForEach(
                b => b.SubmitMessage += Outbound_blobChanged);
            _outboundScalarBindings.ForEach(
                b => b.SubmitMessage += Outbound_scalarChanged);
            _listeningOutbound = true;
            // Object 1, method 9 is the same pair the password check waits for among inbound
            // blobs.
            _endpoint.FetchState(1, 9, 0b00111111, 0); //wich data the other end wants to send.
        }

        /// <summary>
        /// Start accepting and routing received (=inbound) messages.
        /// </summary>
        public void StartInbound()
        {
            if (_listeningInbound)
            {
                return;
            }
            // A fresh token source and fresh reset events are made on each start, because a
            // cancelled source cannot be reset.
            _stopconsumers = new CancellationTokenSource();
            _consumeScalarsStarted = new ManualResetEvent(false);
            _consumeBinariesStarted = new ManualResetEvent(false);
            Task.Factory
                .StartNew(ConsumeScalars);
            Task.Factory
                .StartNew(ConsumeBinaries);
            // Blocks the caller until both consumer tasks have entered their loops; only then are
            // endpoint events subscribed.
            _consumeScalarsStarted.WaitOne();
            _consumeBinariesStarted.WaitOne();
            _endpoint.BlobMessageReceived +=
                Endpoint_BlobMessageReceived;
            _endpoint.ScalarMessageReceived +=
                Endpoint_ScalarMessageReceived;
            _listeningInbound = true;
        }

        public void StopInbound()
        {
            if (!_listeningInbound)
            {
                return;
            }
            // Cancelling ends both consumer loops. Queued items stay in the collections, which are
            // reused, so they are consumed after the next StartInbound.
            _stopconsumers.Cancel();
            _endpoint.BlobMessageReceived -=
                Endpoint_BlobMessageReceived;
            _endpoint.ScalarMessageReceived -=
                Endpoint_ScalarMessageReceived;
            _listeningInbound = false;
        }

        public GarsanixConnectionMediatorWithBlockingQueue()
        {
            // The queues are created once per instance and live until Dispose.
            _receivedScalars = new BlockingCollection<GarsanixScalarMessageEventArgs>();
            _receivedBinaries = new BlockingCollection<GarsanixBinaryMessageEventArgs>();
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls return here.
            if (_disposed)
            {
                return;
            }
            // Stops the consumers, unsubscribes, and releases the queues, token source and reset events.
            if (disposing)
            {
                // StopInbound only unsubscribes while listening; the removals below repeat it
                // unconditionally, which has no effect for a handler that is not attached.
                StopInbound();
                _endpoint.BlobMessageReceived -=
                    Endpoint_BlobMessageReceived;
                _endpoint.ScalarMessageReceived -=
                    Endpoint_ScalarMessageReceived;
                _outboundBlobBindings.ForEach(b => b.SubmitMessage -= Outbound_blobChanged);
                _outboundScalarBindings.ForEach(b => b.SubmitMessage -= Outbound_scalarChanged);
                _receivedScalars.Dispose();
                _receivedBinaries.Dispose();
                // Null-conditional because these exist only after StartInbound has run at least
                // once.
                _stopconsumers?.Dispose();
                _consumeScalarsStarted?.Dispose();
                _consumeBinariesStarted?.Dispose();
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The named contract selects the layer-zero key formatter used by both consumers.
        /// </summary>
        [Import("layer.zero.key.formatter")]
        private IRoutingKeyFormatter _keyFormatter;
        [Import]
        private Branding.IOemBrandingInfoProvider
            _oemBrandingProvider;

        /// <summary>
        /// A factory rather than a single instance: each password check creates its own provider
        /// export and disposes it.
        /// </summary>
        [Import]
        private ExportFactory<Security.OemPasswordAutenticationProvider>
            _oemPasswordAuthProviderFactory;

        private IGarsanixEndpoint _endpoint;
        private IConnection _connection;
        private GarsanixTrafficJournal _journal;
        private List<IOutboundBlobBinding> _outboundBlobBindings;
        private List<IOutboundScalarBinding> _outboundScalarBindings;
        private Dictionary<string, IInboundBlobBinding> _inboundBlobRoutes;
        private Dictionary<string, IInboundScalarBinding> _inboundScalarRoutes;
        private bool _disposed;
        private bool _listeningOutbound;
        private bool _listeningInbound;
        private BlockingCollection<GarsanixScalarMessageEventArgs> _receivedScalars;
        private BlockingCollection<GarsanixBinaryMessageEventArgs> _receivedBinaries;
        /// <summary>
        /// Replaced on each StartInbound and cancelled by StopInbound.
        /// </summary>
        private CancellationTokenSource _stopconsumers;
        private ManualResetEvent _consumeScalarsStarted;
        private ManualResetEvent _consumeBinariesStarted;
    }
}
