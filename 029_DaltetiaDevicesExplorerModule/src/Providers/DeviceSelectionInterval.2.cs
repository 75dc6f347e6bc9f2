/*
 * A shared time gate: one instance answers whether more than 1500 ms have passed since the
 * previous check, under a lock so that reading and resetting happen together.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceSelectionInterval
    {
        private readonly object _lock;
        private DateTime _selectedOn;
        private const int _minimalInterval = 1500;

        public DeviceSelectionInterval()
        {
            _lock = new object();
            _selectedOn = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 0, _minimalInterval));
        }

        public bool IsElapsed()
        {
            lock (_lock)
            {
                var timeSpan = DateTime.Now.Subtract(_selectedOn);
                // Every call restarts the interval, even one that returns false, so rapid repeated
                // calls keep failing.
                _selectedOn = DateTime.Now;
                return timeSpan.TotalMilliseconds > _minimalInterval;
            }
        }
    }
}
