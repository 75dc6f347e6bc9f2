/*
 * Holds a device-connection session in memory and defines the LiteDB record it is loaded from. The
 * session is three sets of device ids (green, amber, red) plus a default connection mode. Each Add
 * method puts the given ids into one set and removes them from the other two while holding a write
 * lock. After the lock is released, it calls the altered callback, and only if some set changed.
 * GetSnapshot reads every field under a read lock and returns sorted copies, so the callback never
 * sees a half-applied change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace Daltetia.Session.Providers
{
	[Serializable]
	public sealed class DeviceConnectionSessionInfoLiteDb
	{
		/// <summary>
		/// Each new record gets its own id; the provider's update path copies the stored id forward
		/// so that Update replaces the existing document.
		/// </summary>
		public ObjectId Id { get; set; } = new ObjectId();

		public uint[] DeviceGreenList { get; set; } = new uint[] { };

		public uint[] DeviceAmberList { get; set; } = new uint[] { };

		public uint[] DeviceRedList { get; set; } = new uint[] { };

		public DefaultConnectionMode ConnectionMode { get; set; } = DefaultConnectionMode.GreenByDefault;
	}

	internal sealed class DeviceConnectionSessionInfo : IDeviceConnectionSessionInfo, IDisposable
	{
		/// <summary>
		/// Called with this instance after a change has altered state. It runs outside the lock
		/// because ReaderWriterLockSlim's default policy refuses recursion, and a handler that
		/// calls GetSnapshot while the write lock is held would throw.
		/// </summary>
		private readonly Action<DeviceConnectionSessionInfo> _altered;
		private readonly System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();

		private HashSet<uint> _deviceGreenList = new HashSet<uint>();
		private HashSet<uint> _deviceAmberList = new HashSet<uint>();
		private HashSet<uint> _deviceRedList = new HashSet<uint>();
		private DefaultConnectionMode _connectionMode = DefaultConnectionMode.GreenByDefault;

		/// <summary>
		/// Enters the read lock when constructed and leaves it on Dispose, so a using block
		/// releases the lock even when its body throws.
		/// </summary>
		private readonly struct ReadLockScope : IDisposable
		{
			private readonly System.Threading.ReaderWriterLockSlim _lock;
			public ReadLockScope(System.Threading.ReaderWriterLockSlim rwLock) { _lock = rwLock; _lock.EnterReadLock(); }
			public void Dispose() => _lock.ExitReadLock();
		}

		private readonly struct WriteLockScope : IDisposable
		{
			private readonly System.Threading.ReaderWriterLockSlim _lock;
			public WriteLockScope(System.Threading.ReaderWriterLockSlim rwLock) { _lock = rwLock; _lock.EnterWriteLock(); }
			public void Dispose() => _lock.ExitWriteLock();
		}

		/// <summary>
		/// A null record or null arrays give empty lists and GreenByDefault mode; duplicate ids in a stored
		/// array collapse into one entry.
		/// </summary>
		internal DeviceConnectionSessionInfo(DeviceConnectionSessionInfoLiteDb initialValues, Action<DeviceConnectionSessionInfo> altered)
		{
			_altered = altered;

			_deviceGreenList = new HashSet<uint>(initialValues?.DeviceGreenList ?? Array.Empty<uint>());
			_deviceAmberList = new HashSet<uint>(initialValues?.DeviceAmberList ?? Array.Empty<uint>());
			_deviceRedList = new HashSet<uint>(initialValues?.DeviceRedList ?? Array.Empty<uint>());
			_connectionMode = initialValues?.ConnectionMode ?? DefaultConnectionMode.GreenByDefault;
		}

		/// <summary>
		/// Moves each listed id into amber. Example: green {1,2}, amber {}, red {3};
		/// AddAmberItems([2,3]) gives green {1}, amber {2,3}, red {} and fires the callback; a
		/// second identical call changes no count and fires nothing.
		/// </summary>
		public void AddAmberItems(List<uint> list)
		{
			bool isAltered;
			using (new WriteLockScope(_lock))
			{
				var greenCountBefore = _deviceGreenList.Count;
				var amberCountBefore = _deviceAmberList.Count;
				var redCountBefore = _deviceRedList.Count;

				_deviceGreenList.ExceptWith(list);
				_deviceAmberList.UnionWith(list);
				_deviceRedList.ExceptWith(list);

				// Comparing counts is enough because ExceptWith can only shrink a set and
				// UnionWith can only grow one, so any membership change shows up as a size change.
				isAltered = greenCountBefore != _deviceGreenList.Count ||
					amberCountBefore != _deviceAmberList.Count ||
					redCountBefore != _deviceRedList.Count;
			}
			if (isAltered)
				_altered(this);
		}

		public void AddGreenItems(List<uint> list)
		{
			bool isAltered;
			using (new WriteLockScope(_lock))
			{
				var greenCountBefore = _deviceGreenList.Count;
				var amberCountBefore = _deviceAmberList.Count;
				var redCountBefore = _deviceRedList.Count;

				_deviceGreenList.UnionWith(list);
				_deviceAmberList.ExceptWith(list);
				_deviceRedList.ExceptWith(list);

				isAltered = greenCountBefore != _deviceGreenList.Count ||
					amberCountBefore != _deviceAmberList.Count ||
					redCountBefore != _deviceRedList.Count;
			}
			if (isAltered)
				_altered(this);
		}

		public void AddRedItems(List<uint> list)
		{
			bool isAltered;
			using (new WriteLockScope(_lock))
			{
				var greenCountBefore = _deviceGreenList.Count;
				var amberCountBefore = _deviceAmberList.Count;
				var redCountBefore = _deviceRedList.Count;

				_deviceGreenList.ExceptWith(list);
				_deviceAmberList.ExceptWith(list);
				_deviceRedList.UnionWith(list);

				isAltered = greenCountBefore != _deviceGreenList.Count ||
					amberCountBefore != _deviceAmberList.Count ||
					redCountBefore != _deviceRedList.Count;
			}
			if (isAltered)
				_altered(this);
		}

		public DefaultConnectionMode ConnectionMode
		{
			get { using (new ReadLockScope(_lock)) return _connectionMode; }
			set
			{
				bool isAltered = false;
				using (new WriteLockScope(_lock))
				{
					if (_connectionMode != value)
					{
						_connectionMode = value;
						isAltered = true;
					}
				}
				if (isAltered)
					_altered(this);
			}
		}

		/// <summary>
		/// The arrays are new and sorted ascending, so callers get a stable order and cannot change
		/// the live sets through them.
		/// </summary>
		public DeviceConnectionSnapshot GetSnapshot()
		{
			using (new ReadLockScope(_lock))
			{
				return new DeviceConnectionSnapshot(
					_connectionMode,
					_deviceGreenList.OrderBy(x => x).ToArray(),
					_deviceAmberList.OrderBy(x => x).ToArray(),
					_deviceRedList.OrderBy(x => x).ToArray());
			}
		}

		/// <summary>
		/// After this, any property or method that takes the lock throws ObjectDisposedException.
		/// </summary>
		public void Dispose()
		{
			_lock?.Dispose();
		}
	}
}
