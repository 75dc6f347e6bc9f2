/*
 * Tracks device ids in three lists (green, amber, red) plus a connection mode, all guarded by one
 * reader-writer lock, and reports each real change through the callback given at construction.
 * Each Add method moves the given ids into one set and out of the other two under the write lock,
 * so an added id ends up only in the set it was last added to. The callback runs after the lock is
 * released, so it can call GetSnapshot or the getter without re-entering a held lock. GetSnapshot
 * copies the state under the read lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Daltetia.Session.Providers
{
	internal sealed class DeviceConnectionSessionInfo : IDeviceConnectionSessionInfo, IDisposable
	{
		private readonly Action<DeviceConnectionSessionInfo> _altered;
		private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
		private HashSet<uint> _deviceGreenList = new HashSet<uint>();
		private HashSet<uint> _deviceAmberList = new HashSet<uint>();
		private HashSet<uint> _deviceRedList = new HashSet<uint>();
		private DefaultConnectionMode _connectionMode = DefaultConnectionMode.AmberedInternalConnections;

		/// <summary>
		/// A null initialValues gives three empty sets and the AmberedInternalConnections mode; the
		/// source arrays are copied, so later changes to them do not reach this object.
		/// </summary>
		internal DeviceConnectionSessionInfo(DeviceConnectionSessionInfoLiteDb initialValues, Action<DeviceConnectionSessionInfo> altered)
		{
			_altered = altered;
			_deviceGreenList = new HashSet<uint>(initialValues?.DeviceGreenList ?? Array.Empty<uint>());
			_deviceAmberList = new HashSet<uint>(initialValues?.DeviceAmberList ?? Array.Empty<uint>());
			_deviceRedList = new HashSet<uint>(initialValues?.DeviceRedList ?? Array.Empty<uint>());
			_connectionMode = initialValues?.ConnectionMode ?? DefaultConnectionMode.AmberedInternalConnections;
		}

		public void AddAmberItems(List<uint> list)
		{
			bool altered;
			using (WriteLockScope _ = new WriteLockScope(_lock))
			{
				int initialGreenListCount = _deviceGreenList.Count;
				int initialAmberListCount = _deviceAmberList.Count;
				int initialRedListCount = _deviceRedList.Count;
				_deviceGreenList.ExceptWith(list);
				_deviceAmberList.UnionWith(list);
				_deviceRedList.ExceptWith(list);
				// Any move changes at least one count, so comparing counts detects a change: with
				// green {1,2} and amber {3}, adding amber [2] takes green from 2 to 1 and amber
				// from 1 to 2, while adding amber [3] again leaves every count unchanged and fires
				// no callback.
				altered = (_deviceGreenList.Count != initialGreenListCount
					|| _deviceAmberList.Count != initialAmberListCount)
					|| _deviceRedList.Count != initialRedListCount;
			}
			// Called outside the write lock, since a callback that read this object while the lock
			// was held would try to enter a lock already held by its thread.
			if (altered) _altered(this);
		}

		public void AddGreenItems(List<uint> list)
		{
			bool altered;
			using (WriteLockScope _ = new WriteLockScope(_lock))
			{
				int initialGreenListCount = _deviceGreenList.Count;
				int initialAmberListCount = _deviceAmberList.Count;
				int initialRedListCount = _deviceRedList.Count;
				_deviceGreenList.UnionWith(list);
				_deviceAmberList.ExceptWith(list);
				_deviceRedList.ExceptWith(list);
				altered = (_deviceGreenList.Count != initialGreenListCount
					|| _deviceAmberList.Count != initialAmberListCount)
					|| _deviceRedList.Count != initialRedListCount;
			}
			if (altered) _altered(this);
		}

		public void AddRedItems(List<uint> list)
		{
			bool altered;
			using (WriteLockScope _ = new WriteLockScope(_lock))
			{
				int initialGreenListCount = _deviceGreenList.Count;
				int initialAmberListCount = _deviceAmberList.Count;
				int initialRedListCount = _deviceRedList.Count;
				_deviceGreenList.ExceptWith(list);
				_deviceAmberList.ExceptWith(list);
				_deviceRedList.UnionWith(list);
				altered = (_deviceGreenList.Count != initialGreenListCount
					|| _deviceAmberList.Count != initialAmberListCount)
					|| _deviceRedList.Count != initialRedListCount;
			}
			if (altered) _altered(this);
		}

		public DefaultConnectionMode ConnectionMode
		{
			get
			{
				using (ReadLockScope _ = new ReadLockScope(_lock))
				{
					return _connectionMode;
				}
			}
			// Setting the current value again changes nothing and fires no callback.
			set
			{
				bool altered = false;
				using (WriteLockScope _ = new WriteLockScope(_lock))
				{
					if (_connectionMode != value)
					{
						_connectionMode = value;
						altered = true;
					}
				}
				if (altered) _altered(this);
			}
		}

		/// <summary>
		/// Each array is a sorted ascending copy, so the snapshot stays fixed after later changes
		/// and callers never touch the live sets.
		/// </summary>
		public DeviceConnectionSnapshot GetSnapshot()
		{
			using (ReadLockScope _ = new ReadLockScope(_lock))
			{
				return new DeviceConnectionSnapshot(_connectionMode
					, _deviceGreenList.OrderBy(x => x).ToArray()
					, _deviceAmberList.OrderBy(x => x).ToArray()
					, _deviceRedList.OrderBy(x => x).ToArray());
			}
		}

		public void Dispose()
		{
			_lock?.Dispose();
		}

		/// <summary>
		/// Enters the read lock on construction and leaves it on Dispose, so a using block releases
		/// it even on return or exception.
		/// </summary>
		private readonly struct ReadLockScope : IDisposable
		{
			private readonly ReaderWriterLockSlim _lock;
			public ReadLockScope(ReaderWriterLockSlim rwLock)
			{
				_lock = rwLock;
				_lock.EnterReadLock();
			}
			public void Dispose() => _lock.ExitReadLock();
		}

		/// <summary>
		/// The write counterpart of ReadLockScope, giving one writer exclusive access until
		/// disposal.
		/// </summary>
		private readonly struct WriteLockScope : IDisposable
		{
			private readonly ReaderWriterLockSlim _lock;
			public WriteLockScope(ReaderWriterLockSlim rwLock)
			{
				_lock = rwLock;
				_lock.EnterWriteLock();
			}
			public void Dispose() => _lock.ExitWriteLock();
		}
	}
}
