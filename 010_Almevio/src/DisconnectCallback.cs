/*
 * Wraps one device's disconnect callbacks so that, after they run in list order, AlmeVio drops
 * every entry for that GarsanixHandle. DeviceConnectionDetails builds one for each Connect and
 * hands it to the DeviceListener, which runs it when native code reports a disconnect.
 */
using Almevio.NET;
using System.Collections.Generic;
using System.Linq;

namespace Almevio
{
    /// <summary>
    /// Runs the caller's disconnect callbacks and then drops the device from AlmeVio's discovered
    /// list.
    /// </summary>
    internal class DisconnectCallback : IDisconnectCallback
    {
        private readonly List<IDisconnectCallback> _wrappedCallbacks;
        private readonly AlmeVio _almeVio;
        private readonly int _garsanixHandle;

        internal DisconnectCallback(IEnumerable<IDisconnectCallback> wrappedCallbacks, AlmeVio almeVio, int garsanixHandle)
        {
            // The sequence is copied to a list once, so later changes to the source don't change
            // which callbacks run.
            _wrappedCallbacks = wrappedCallbacks.ToList();
            _almeVio = almeVio;
            _garsanixHandle = garsanixHandle;
        }

        public void Disconnected()
        {
            _wrappedCallbacks.ForEach(callback => callback.Disconnected());
            _almeVio.NotifyDeviceConnectionLost(_garsanixHandle);
        }
    }
}
