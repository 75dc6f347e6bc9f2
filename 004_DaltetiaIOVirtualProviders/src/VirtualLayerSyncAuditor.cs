using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Daltetia.Data;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Aided in synchronisation a device layer model layout.
    /// </summary>
    [DebuggerDisplay("Virtual Layer Auditor: Chan: {_layer.ChannelNumber}, Layer {_layer.LayerNumber} for {_deviceInfo.DeviceName} {_deviceInfo.OemModelName} (mod:{_deviceInfo.ModelNo} i/f:{_deviceInfo.InterfaceNo})")]
    internal sealed class VirtualLayerSyncAuditor : ILayerSynchronisationAuditor, IDisposable
    {
        private ILayerModelLayout _layer;
        private IDeviceInfo _deviceInfo;
        private Action<ILayerModelLayout> _synchronise;
        private readonly Lazy<IInitialiseChannelLayerEntityProvider> _initChanLayerProvider;
        /// <summary>
        /// Cancelled only by Dispose, which ends a pending Execute delay.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Artificial latency between recall trigger and entity-bank sync (ms).
        /// Defaults to 700; override at process startup via
        /// <c>SE9_VIRTUAL_SYNC_DELAY_MS</c>.
        /// </summary>
        private static readonly int SyncDelayMs =
            int.TryParse(Environment.GetEnvironmentVariable("SE9_VIRTUAL_SYNC_DELAY_MS"),
                          out var parsed) && parsed >= 0 ? parsed : 700;

        /// <summary>
        /// Class constructor implementation.
        /// </summary>
        /// <param name="initChanLayerProvider">The lazy initialised provider that is responsible for initialising channel layer entities.</param>
        public VirtualLayerSyncAuditor(Lazy<IInitialiseChannelLayerEntityProvider> initChanLayerProvider)
        {
            this._initChanLayerProvider = initChanLayerProvider;
        }

        /// <summary>
        /// Execute the synchronisation process in an async manner.
        /// </summary>
        /// <param name="timeoutPeriod">The timeout period to await for a successful response.</param>
        /// <returns></returns>
        public async Task<bool> Execute(TimeSpan timeoutPeriod)
        {
            // Disposal during the delay makes this return false without synchronising.
            try
            {
                // SyncDelayMs is read once per process. Negative or non-numeric values fall back
                // to 700, and 0 skips the wait.
                if (SyncDelayMs > 0)
                    await Task.Delay(SyncDelayMs, _cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            // After ConfigureAwait(false) this runs on a thread-pool thread.
            Synchronise();
            return true;
        }

        internal void Init(ILayerModelLayout layer, IDeviceInfo deviceInfo, Action<ILayerModelLayout> synchronise = null)
        {
            this._layer = layer;
            this._deviceInfo = deviceInfo;
            this._synchronise = synchronise;
        }

        private void Synchronise()
        {
            // With the device callback, sync happens at most once per binding. Without it,
            // defaults are parsed on every call.
            if (_synchronise != null)
            {
                _synchronise(_layer);
                return;
            }

            _initChanLayerProvider.Value.Parse(_deviceInfo.ModelNo, _deviceInfo.InterfaceNo, _layer.ChannelNumber, _layer.LayerNumber,
                                                _layer.AllEntities);
        }

        /// <summary>
        /// Start the synchronisation process in an async manner.
        /// </summary>
        /// <param name="timeoutPeriod">The timeout period to await for a successful response.</param>
        /// <param name="synchronised">Action to perform once the synchronisation process has taken place successfully.</param>
        /// <param name="timedOut">Action to perform once the synchronisation process has timed out.</param>
        /// <returns></returns>
        public Task Start(TimeSpan timeoutPeriod, Action synchronised, Action timedOut)
        {
            // Unlike Execute, there is no delay. synchronised runs only if Synchronise returns
            // normally; an exception faults the returned Task instead.
            return Task.Run(() =>
            {
                Synchronise();
                synchronised();
            });
        }

        /// <summary>
        /// Part of the <see cref="IDisposable"/> contract.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Cancels first so a pending Execute returns false. The catch lets a second
                // Dispose pass.
                _cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // already disposed
            }
            _cts.Dispose();
        }
    }
}
