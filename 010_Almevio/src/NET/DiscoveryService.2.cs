using System;
using System.Runtime.InteropServices;

namespace Almevio.NET
{
    /// <summary>
    /// Owns one native discovery service handle.
    /// </summary>
    internal class DiscoveryService : IDisposable
    {
        private IntPtr AlmevioDiscoveryService;

        /// <summary>
        /// The native side keeps a pointer to this delegate, so the caller must keep the delegate
        /// alive. AlmeVio does this through a field.
        /// </summary>
        public DiscoveryService(AlmevioNative.IpCallbackDelegate discoveredCallback)
        {
            var pFnInit = Marshal.GetFunctionPointerForDelegate(discoveredCallback);
            AlmevioDiscoveryService = AlmevioNative.CreateDiscoveryServiceOnly(pFnInit);
        }

        private void Release(bool disposing)
        {
            lock (this)
            {
                // Checking for zero makes release happen only once across Dispose and the
                // finalizer.
                if (AlmevioDiscoveryService != IntPtr.Zero)
                {
                    AlmevioNative.ReleaseDiscoveryService(AlmevioDiscoveryService);
                    AlmevioDiscoveryService = default(IntPtr);
                }
            }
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
            // This is only meaningful after the constructor has created the handle.
            AlmevioNative.StartDiscoveryService(AlmevioDiscoveryService);
        }
    }
}
