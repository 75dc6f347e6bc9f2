/*
 * Wraps a single dial attempt for one device. The constructor registers the instance with
 * NativeCallbacks and keeps the returned context. ConnectAndSubscribeWithCompletion passes that
 * context, plus the shared native callback pointers, to the native connect call. DeliverCompletion
 * and DeliverDisconnect set the attempt's outcome field to 1 (connected) or 2 (failed or
 * disconnected) and then call the owner's epoch-ended action. DeviceConnectionDetails reads that
 * outcome to decide whether to reuse, refuse or replace the listener. Disconnect asks native code
 * to release the device, with a release acknowledgment registered against the same context.
 */
using Almevio.NET.Logging;
using log4net;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Environment = System.Environment;

namespace Almevio.NET
{
    /// <summary>
    /// One dial attempt's view of a device: routes the native callbacks of that attempt to
    /// the caller's callbacks and records the attempt's outcome.
    /// </summary>
    internal sealed class DeviceListener
    {
        /// <summary>
        /// This static count comes from NativeCallbacks and is shared with DiscoveryService, so it
        /// is not a per-listener figure.
        /// </summary>
        internal static int PendingReleaseCountForTests => NativeCallbacks.PendingReleaseAcksForTests;

        /// <summary>
        /// Read through Volatile because the Deliver methods write the field with Interlocked or
        /// Volatile, and HoldsLiveConnection reads it without taking any lock.
        /// </summary>
        internal int EpochOutcome => Volatile.Read(ref _epochOutcome);

        internal int ReleaseCallsForTests => Volatile.Read(ref _releaseCalls);

        /// <summary>
        /// The registration context handed to the native connect call for this attempt.
        /// </summary>
        internal IntPtr ContextForTests => _context;

        /// <summary>
        /// Fixed for the listener's lifetime; both the native connect call and the release
        /// acknowledgment of this attempt carry it.
        /// </summary>
        private readonly IntPtr _context;
        private readonly Int32 _garsanixHandle;
        private readonly IModelInterfaceLookup _interfaceLookup;
        private readonly IParameterCallback _parameterCallback;
        private readonly IHeartbeatCallback _heartbeatCallback;
        private readonly IDisconnectCallback _disconnectCallback;
        private readonly ICompletionCallback _connectedCallback;
        /// <summary>
        /// Supplied by DeviceConnectionDetails; invoked after any disconnect delivery or
        /// unsuccessful completion, never after a successful completion.
        /// </summary>
        private readonly Action<DeviceListener> _onEpochEnded;

        // 0: dialing, 1: connected, 2: failed or disconnected.
        private Int32 _epochOutcome;

        private Int32 _releaseCalls;

        private static readonly log4net.ILog log =
           LogManager.GetLogger(typeof(DeviceListener));

        // ---------------------------------------------------------------------
        //  Construction
        // ---------------------------------------------------------------------
        public DeviceListener(
            Int32 garsanixHandle,
            IModelInterfaceLookup interfaceLookup,
            IParameterCallback parameterCallback,
            IDisconnectCallback disconnectCallback,
            IHeartbeatCallback heartbeatCallback,
            ICompletionCallback connectedCallback,
            Action<DeviceListener> onEpochEnded)
        {
            _parameterCallback = parameterCallback;
            _heartbeatCallback = heartbeatCallback;
            _disconnectCallback = disconnectCallback;
            _connectedCallback = connectedCallback;
            _onEpochEnded = onEpochEnded;
            _garsanixHandle = garsanixHandle;
            _interfaceLookup = interfaceLookup;

            // Native code is handed a context that resolves back to this monitor.
            _context = NativeCallbacks.Register(this);
        }

        // ---------------------------------------------------------------------
        //  One native context = one dial attempt.
        // ---------------------------------------------------------------------
        internal bool ConnectAndSubscribeWithCompletion(AlmevioNative.DeviceConnectionDetails connectionDetails)
        {
            // The native result is returned as is; DeviceConnectionDetails ignores it, so callers
            // learn the outcome only through the completion callback.
            return AlmevioNative.ConnectDeviceAndSubscribeWithContext(connectionDetails, NativeCallbacks.ParamPtr,
                NativeCallbacks.HeartbeatPtr, NativeCallbacks.DisconnectedPtr, NativeCallbacks.CompletionPtr,
                _context);
        }

        internal void DeliverCompletionForTests(bool success) => DeliverCompletion(success);

        internal void DeliverDisconnectForTests() => DeliverDisconnect();

        internal void Disconnect()
        {
            Interlocked.Increment(ref _releaseCalls);
            // The release is keyed by GarsanixHandle rather than by context; the acknowledgment is
            // registered against this attempt's context with null as its second argument.
            AlmevioNative.ReleaseDeviceConnectionWithContext(_garsanixHandle, NativeCallbacks.ReleasedPtr,
                NativeCallbacks.RegisterReleaseAck(_context, null));
        }

        internal void DeliverDisconnect()
        {
            // Written unconditionally, so a disconnect overrides any outcome: a recorded 1 becomes
            // 2, and a later DeliverCompletion(true) leaves it at 2 because its compare only
            // succeeds from 0.
            Volatile.Write(ref _epochOutcome, 2);
            try
            {
                var disconnect = _disconnectCallback;
                if (disconnect == null) { return; }
                disconnect.Disconnected();
            }
            finally
            {
                // Placed in finally so the owner hears that the epoch ended even when no
                // disconnect callback exists or the callback throws.
                _onEpochEnded?.Invoke(this);
            }
        }

        internal void DeliverCompletion(bool success)
        {
            // First outcome wins: only a dialing attempt takes the completion's outcome.
            Interlocked.CompareExchange(ref _epochOutcome, success ? 1 : 2, 0);
            try
            {
                var completion = _connectedCallback;
                if (completion == null) { return; }
                // The callback receives the caller's success value even when the outcome was
                // already settled: after 1 was recorded, a later false still reaches
                // Complete(false) and ends the epoch.
                completion.Complete(success);
            }
            finally
            {
                // A failed dial ends the epoch; a connected one ends through DeliverDisconnect.
                if (!success) { _onEpochEnded?.Invoke(this); }
            }
        }

        internal void DeliverParam(ref AlmevioNative.DataResults dataResults) => OnParamCb(ref dataResults);

        internal void DeliverHeartbeat() => OnHeartbeatCb();

        private void AddDebugLogging(ref AlmevioNative.DataResults dataResults)
        {
            // Returning here skips the method lookup and struct formatting, so that work is done
            // only at Debug level.
            if (!log.IsDebugEnabled)
            {
                return;
            }
            
            string paramInfo = string.Empty;
            // The lookup is null when the factory was absent or returned null, which leads to the
            // not-found message instead of method details.
            MethodInfo? methodInfo = _interfaceLookup?.Lookup(dataResults.destinationDevice.objectNumber,
                dataResults.method.index, dataResults.method.layer);
            
            if (methodInfo != null)
            {
                paramInfo = $"Object: {dataResults.destinationDevice.objectNumber} Method: {dataResults.method.index} Layer: {dataResults.method.layer} ParamType: {methodInfo.StrMethodDataTypeName} MethodName: {methodInfo.StrObjectMethodName}";
            }
            else
            {
                log.Debug($"Didn't find object in database with Object: {dataResults.destinationDevice.objectNumber} Method: {dataResults.method.index} Layer: {dataResults.method.layer}");
            }
            
            var structAsString = LogFormat.GetStructAsString(dataResults);
            var lines = new string[] { paramInfo, structAsString };
            // Blank entries are dropped, so when no method info was found the message holds only
            // the struct text.
            var log4NetMessage = string.Join($"{Environment.NewLine}", lines.Where(a => !string.IsNullOrWhiteSpace(a)));
            
            log.Debug(log4NetMessage);
        }

        /// <summary>
        /// lBlobLength separates the two kinds of update: any value above zero is treated as a
        /// blob, and zero or a negative value as an integer read from param.
        /// </summary>
        private void OnParamCb(ref AlmevioNative.DataResults dataResults)
        {
            // Data from the native callback is valid only for the duration of the callback,
            // so the value is copied here.

            if (dataResults.lBlobLength > 0)
            {
                int length = dataResults.lBlobLength;
                var blob = new byte[length];
                // Copies exactly length bytes into a managed array before handing it on; for
                // example, an lBlobLength of 4 yields a 4-byte array.
                Marshal.Copy(dataResults.pBlobData, blob, 0, length);
                _parameterCallback?.OnParam(new ParameterBlob
                {
                    objectNum = dataResults.destinationDevice.objectNumber,
                    method = dataResults.method.index,
                    layer = dataResults.method.layer,
                    dataType = dataResults.method.dataType,
                    blobData = blob
                });
                // The same native bytes are read again as ANSI text, only for the Info log line.
                var str = Marshal.PtrToStringAnsi(dataResults.pBlobData, dataResults.lBlobLength);
                var message = $"Param update {dataResults.method} {str}";
                log.Info(message);
                AddDebugLogging(ref dataResults);
            }
            else
            {
                _parameterCallback?.OnParam(new ParameterInt
                {
                    objectNum = dataResults.destinationDevice.objectNumber,
                    method = dataResults.method.index,
                    layer = dataResults.method.layer,
                    dataType = dataResults.method.dataType,
                    value = dataResults.param,
                });
                var message = $"Param update {dataResults.method} {dataResults.param}";
                log.Info(message);
                AddDebugLogging(ref dataResults);
            }
        }

        private void OnHeartbeatCb()
        {
            // Does nothing when no heartbeat callback was supplied, as in the test helpers that
            // pass null for every callback.
            _heartbeatCallback?.OnHearbeat();
        }
    }
}
