using System;
using System.ComponentModel.Composition;

namespace Daltetia.Devices.Explorer.Module.Providers
{
	/// <summary>
	/// Controls the show interval between device selections.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceSelectionInterval
	{
		/// <summary>
		///     The interval of time to wait between a new device instantiation in millisecond.
		/// </summary>
		private const int _minimalInterval = 1500;
		private readonly object _lock;
		private DateTime _selectedOn;
		/// <summary>
		///     Create a new instance of the class <see cref="DeviceSelectionInterval"/>
		/// </summary>
		public DeviceSelectionInterval()
		{
			_lock = new Object();
			// Backdated by one interval, so the first call does not wait a full 1500 ms.
			_selectedOn = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 0, _minimalInterval));
		}

		/// <summary>
		/// Returns true if the minimal interval has elapsed since the last call, and restarts the interval.
		/// </summary>
		public bool IsElapsed()
		{
			lock (_lock)
			{
				TimeSpan timeSpan = DateTime.Now.Subtract(_selectedOn);
				// Every call restarts the interval, even one that returns false. Calls at 0, 1000
				// and 2000 ms return false for the last two.
				_selectedOn = DateTime.Now;
				return timeSpan.TotalMilliseconds > _minimalInterval;
			}
		}
	}
}
