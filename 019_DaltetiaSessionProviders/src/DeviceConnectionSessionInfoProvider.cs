/*
 * Keeps one shared device-connection session, loaded lazily from a LiteDB collection, and writes
 * its changes back through a background saver. On first Fetch the session is built from the first
 * stored record; if the collection is empty, a default record is inserted first. Every change to
 * the session calls ApplyChange, which queues a full sorted snapshot on the saver. The saver's
 * update callback writes the latest queued item over the stored document, then raises
 * SessionChanged with a new session built from what was written. Disposing commits pending changes
 * before disposing the saver.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace Daltetia.Session.Providers
{
	[Export(typeof(IDeviceConnectionSessionInfoProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceConnectionSessionInfoProvider : IDeviceConnectionSessionInfoProvider, IDisposable
	{
		public sealed class ChangeItem
		{
			public uint[] DeviceGreenList { get; set; } = new uint[] { };

			public uint[] DeviceAmberList { get; set; } = new uint[] { };

			public uint[] DeviceRedList { get; set; } = new uint[] { };

			public DefaultConnectionMode ConnectionMode { get; set; } = DefaultConnectionMode.GreenByDefault;
		}

		private readonly BackgroundDocumentUpdateProvider<ChangeItem, DeviceConnectionSessionInfoLiteDb> _backgroundSaver;

		private readonly UserCentricConn _connection;

		private readonly Lazy<IDeviceConnectionSessionInfo> _connectionLazy;

		private readonly object _applyChangeLock = new object();

		public EventHandler<IDeviceConnectionSessionInfo> SessionChanged { get; set; }

		[ImportingConstructor]
		public DeviceConnectionSessionInfoProvider(
			UserCentricConn connection,
			BackgroundDocumentUpdateProvider<ChangeItem, DeviceConnectionSessionInfoLiteDb> provider) 
			: this(connection, provider, 700) { }

		public DeviceConnectionSessionInfoProvider(
			UserCentricConn connection,
			BackgroundDocumentUpdateProvider<ChangeItem, DeviceConnectionSessionInfoLiteDb> provider,
			Int32 commitDelayMs)
		{
			_connection = connection;

			// 接続情報は、このオブジェクトが必要になるまで取得しない
			_connectionLazy = new Lazy<IDeviceConnectionSessionInfo>(() => CreateConnection());

			provider.Init(
				fetchDocument: () =>
				{
					// When there is no database, the connection is disposed, the read lock cannot
					// be had within five seconds, or the database is disposed mid-read, this
					// returns null instead of throwing.
					var db = connection?.Db;
					if (db == null || connection.IsDisposed)
						return null;

					try
					{
						if (!connection.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
							return null;
						try
						{
							var collection = db.GetCollection<DeviceConnectionSessionInfoLiteDb>();
							return collection.FindAll().FirstOrDefault();
						}
						finally
						{
							connection.Lock.ExitReadLock();
						}
					}
					catch (ObjectDisposedException)
					{
						return null;
					}
				},
				updateDocument: (changeSet, document) =>
				{
					var db = connection?.Db;
					if (db == null || connection.IsDisposed)
						return;

					// Each item is a complete snapshot, so only the newest one needs writing and
					// earlier items in the set are superseded.
					var changeItem = changeSet.Last();

					var dbObj = new DeviceConnectionSessionInfoLiteDb
					{
						Id = document.Id,
						DeviceGreenList = changeItem.DeviceGreenList,
						DeviceAmberList = changeItem.DeviceAmberList,
						DeviceRedList = changeItem.DeviceRedList,
						ConnectionMode = changeItem.ConnectionMode,
					};
					try
					{
						// A lock timeout throws rather than dropping the change silently. Disposal
						// during the write ends the update without raising SessionChanged.
						if (!connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
							throw new TimeoutException("Failed to acquire write lock for DeviceConnectionSessionInfo database update.");
						try
						{
							var collection = db.GetCollection<DeviceConnectionSessionInfoLiteDb>();
							collection.Update(dbObj);
						}
						finally
						{
							connection.Lock.ExitWriteLock();
						}
					}
					catch (ObjectDisposedException)
					{
						return;
					}

					// The new session is a separate object from the one Fetch returns, but it is
					// wired to ApplyChange, so changes made through it are queued too.
					SessionChanged?.Invoke(this, new DeviceConnectionSessionInfo(dbObj, ApplyChange));
				},
				commitDelayMs);
			_backgroundSaver = provider;
		}

		public IDeviceConnectionSessionInfo Fetch()
		{
			return _connectionLazy.Value;
		}

		private IDeviceConnectionSessionInfo CreateConnection()
		{
			var initialValues = GetSessionInfoFromDb();

			return new DeviceConnectionSessionInfo(initialValues, ApplyChange);
		}

		private DeviceConnectionSessionInfoLiteDb GetSessionInfoFromDb()
		{
			// Takes the write lock rather than a read lock because it may insert. Unlike the saver
			// callbacks, it waits with no timeout.
			_connection.Lock.EnterWriteLock();
			try
			{
				var collection = _connection.Db.GetCollection<DeviceConnectionSessionInfoLiteDb>();
				var all = collection.FindAll().ToList();
				if (all.Any())
					return all.First();

				// An empty database gets a record with empty lists and GreenByDefault mode.
				var dbObj = new DeviceConnectionSessionInfoLiteDb();
				collection.Insert(dbObj);
				return dbObj;
			}
			finally
			{
				_connection.Lock.ExitWriteLock();
			}
		}

		private void ApplyChange(DeviceConnectionSessionInfo obj)
		{
			// Serializes callbacks arriving from different threads, so snapshots are added to the
			// saver one at a time.
			lock (_applyChangeLock)
			{
				var snapshot = obj.GetSnapshot();
				_backgroundSaver.Add(new ChangeItem
				{
					DeviceGreenList = snapshot.GreenList,
					DeviceAmberList = snapshot.AmberList,
					DeviceRedList = snapshot.RedList,
					ConnectionMode = snapshot.ConnectionMode,
				});
			}
		}

		#region IDisposable Support

		private bool disposedValue = false;

		private void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					try
					{
						// Flushes queued changes before disposal. ObjectDisposedException is
						// ignored so that the saver is still disposed afterwards.
						_backgroundSaver.Commit();
					}
					catch (ObjectDisposedException)
					{
					}
					_backgroundSaver.Dispose();
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion
	}
}
