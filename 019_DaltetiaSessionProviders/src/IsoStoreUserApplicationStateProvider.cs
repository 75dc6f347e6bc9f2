/*
 * Stores byte blobs by key as files in isolated storage, scoped to user, domain and assembly. Each
 * operation opens the store, uses it and disposes it while holding a per-instance lock. The part
 * is exported as non-shared, so each importer gets its own instance and its own lock. Separate
 * instances therefore do not serialize against each other. Fetch copies a whole file into memory,
 * and Store overwrites a whole file from a MemoryStream.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.IO.IsolatedStorage;

namespace Daltetia.Session.Providers
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("user.session.isolated.store", typeof(IUserSessionStateProvider))]
    internal sealed class IsoStoreUserApplicationStateProvider : IUserSessionStateProvider
    {
        /// <summary>
        /// Serializes Clear, Fetch and Store on this instance only.
        /// </summary>
        readonly object _syncObject;
        private const IsolatedStorageScope _scope =
               IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;

        public IsoStoreUserApplicationStateProvider()
        {
            _syncObject = new object();
        }

        // Key is relative path
        IsolatedStorageFile GetStore()
        {
            // Passing null for both evidence types lets the runtime pick the identities used for
            // the given scope.
            return IsolatedStorageFile.GetStore(_scope, null, null);
        }

        public void Clear(string key)
        {
            lock (_syncObject)
            {
                using (var store = GetStore())
                {
                    store.DeleteFile(key);
                }
            }
        }

        /// <summary>
        /// Returns an empty stream when the key has no file, as IUserSessionStateProvider promises.
        /// The returned stream is rewound to 0, and the caller owns it.
        /// </summary>
        public MemoryStream Fetch(string key)
        {
            lock (_syncObject)
            {
                using (var store = GetStore())
                {
                    if (store.FileExists(key))
                    {
                        // The file is read fully into memory and the file stream is closed before
                        // the caller sees the data.
                        var ret = new MemoryStream();
                        using (var isoStream = store.OpenFile(key, FileMode.Open))
                        {
                                isoStream.CopyTo(ret);
                                // Rewound so the caller reads from the start without seeking.
                                ret.Position = 0;
                                return ret;
                            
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
                using (var store = GetStore())
                {
                    // Truncate empties an existing file, so content left from a longer earlier
                    // value does not remain after a shorter write.
                    FileMode fileMode = store.FileExists(key) ? FileMode.Truncate : FileMode.Create;
                    using (var isoStream = store.OpenFile(key, fileMode))
                    {
                        // WriteTo copies the whole buffer whatever the position. The reset only
                        // leaves the caller's stream rewound.
                        value.Position = 0;
                        value.WriteTo(isoStream);
                    }
                }
            }
        }
    }
}
