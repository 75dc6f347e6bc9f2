/*
 * Owns one native discovery service. The constructor registers a weak reference to the
 * discovered-callback delegate as a NativeCallbacks context, then creates the native service with
 * the shared discovered pointer and that context; Start launches it. Release runs at most once,
 * from Dispose or the finalizer. Dispose releases the service synchronously and unregisters the
 * context. The finalizer requests a release that reports back through the released pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Almevio.NET
{
    internal class DiscoveryService : IDisposable
    {
        private readonly IntPtr _context;
        /// <summary>
        /// This strong reference sits alongside the weak one registered as the context, so the
        /// delegate lives as long as this object.
        /// </summary>
        private readonly AlmevioNative.IpCallbackDelegate _discoveredCallback;

        private IntPtr AlmevioDiscoveryService;
        private bool _disposed;

        internal static int PendingTeardownCountForTests => NativeCallbacks.PendingReleaseAcksForTests;

        public DiscoveryService(AlmevioNative.IpCallbackDelegate discoveredCallback)
        {
            _discoveredCallback = discoveredCallback;
            _context = NativeCallbacks.Register(new WeakReference<AlmevioNative.IpCallbackDelegate>(discoveredCallback));
            AlmevioDiscoveryService = AlmevioNative.CreateDiscoveryServiceWithContext(NativeCallbacks.DiscoveredPtr, _context);
        }

        internal IntPtr ContextForTests => _context;

        private void Release(bool disposing)
        {
            // A finalizer run after Dispose returns here, because Dispose does not suppress
            // finalization.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Creation returned no handle, so only the context registration needs undoing.
            if (AlmevioDiscoveryService == IntPtr.Zero)
            {
                NativeCallbacks.Unregister(_context);
                return;
            }

            if (disposing)
            {
                AlmevioNative.ReleaseDiscoveryService(AlmevioDiscoveryService);
                NativeCallbacks.Unregister(_context);
            }
            else
            {
                // Swaps the context's weak reference for the delegate itself before the
                // asynchronous release, whose acknowledgment uses the same context.
                NativeCallbacks.Replace(_context, _discoveredCallback);
                AlmevioNative.ReleaseDiscoveryServiceWithContext(AlmevioDiscoveryService,
                    NativeCallbacks.ReleasedPtr, NativeCallbacks.RegisterReleaseAck(_context));
            }
            AlmevioDiscoveryService = default;
        }

        public void Dispose()
        {
            Release(true);
        }

        ~DiscoveryService()
        {
            Release(false);
        }

        internal void Start()
        {
            // A nonzero return means the native discovery service could not be started.
            if (AlmevioNative.StartDiscoveryService(AlmevioDiscoveryService) != 0)
            {
                throw new ExternalException("StartDiscoveryService refused: a discovery lifecycle is already live or still tearing down.");
            }
        }
    }
}
