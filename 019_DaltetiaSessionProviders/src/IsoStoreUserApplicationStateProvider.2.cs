/*
 * Saves and loads byte blobs by key as files in isolated storage, exported to MEF under a named
 * contract with a new instance per import. Every operation opens the store, acts and disposes it
 * inside a lock on a per-instance object, so the lock serializes calls only on the same instance.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.IO.IsolatedStorage;

namespace Daltetia.Session.Providers
{
	[Export("user.session.isolated.store", typeof(IUserSessionStateProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class IsoStoreUserApplicationStateProvider : IUserSessionStateProvider
	{
		private readonly object _syncObject;
		/// <summary>
		/// Scopes storage to the current user, application domain and assembly identity.
		/// </summary>
		private const IsolatedStorageScope _scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;

		public IsoStoreUserApplicationStateProvider()
		{
			_syncObject = new object();
		}

		private IsolatedStorageFile GetStore()
		{ return IsolatedStorageFile.GetStore(_scope, null, null);  }

		public void Clear(string key)
		{
			lock (_syncObject)
			{
				using (IsolatedStorageFile store = GetStore())
				{
					store.DeleteFile(key);
				}
			}
		}

		/// <summary>
		/// Returns an empty stream when the key has no file; otherwise a copy rewound to the start,
		/// which the caller owns and must dispose.
		/// </summary>
		public MemoryStream Fetch(string key)
		{
			lock (_syncObject)
			{
				using (IsolatedStorageFile store = GetStore())
				{
					if (store.FileExists(key))
					{
						var ms = new MemoryStream();
						using (IsolatedStorageFileStream isFileStream = store.OpenFile(key, FileMode.Open))
						{
							isFileStream.CopyTo(ms);
							ms.Position = 0;
							return ms;
						}
					}
				}
				return new MemoryStream();
			}
		}

		public void Store(string key, MemoryStream value)
		{
			lock (_syncObject)
			{
				using (IsolatedStorageFile store = GetStore())
				{
					// Truncate empties an existing file so a shorter value leaves no old bytes
					// after it; CreateNew is used when no file exists yet.
					var fileMode = store.FileExists(key) ? FileMode.Truncate : FileMode.CreateNew;
					using (IsolatedStorageFileStream isFileStream = store.OpenFile(key, fileMode))
					{
						// WriteTo writes the whole buffer whatever the position; resetting it
						// leaves the caller's stream at its start.
						value.Position = 0;
						value.WriteTo(isFileStream);
					}
				}
			}
		}
	}
}
