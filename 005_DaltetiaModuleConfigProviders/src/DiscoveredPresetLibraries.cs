/*
 * Keeps the process-wide registry of discovered preset libraries, shared as a single instance
 * through composition. Master and user libraries live in separate lists, each guarded by its own
 * lock, and a third lock guards the library state value. Readers receive copies taken under the
 * lock, so they can enumerate while others add, insert or remove entries through
 * IAmendDiscoveredPresetLibraryEntries. Operations that need both lists take the master lock first
 * and then the user lock, in the same order everywhere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.ModuleConfig.Providers;

namespace Daltetia.ModuleConfig.Providers
{
    [Export( typeof( IDiscoveredPresetLibraries ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class DiscoveredPresetLibraries: IDiscoveredPresetLibraries, IAmendDiscoveredPresetLibraryEntries
    {
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly object _stateSyncLock;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly object _masterLibLock;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly List<IUserDriveModulePresetLibraryProvider> _userLibraries;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly List<IMasterDriveModulePresetLibraryProvider> _masterLibraries;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private DriveModulePresetLibraryState _state;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly object _userLibLock;

        public DiscoveredPresetLibraries()
        {
            _stateSyncLock = new object();
            _masterLibLock = new object();
            _userLibLock = new object();
            _userLibraries = new List<IUserDriveModulePresetLibraryProvider>();
            _masterLibraries = new List<IMasterDriveModulePresetLibraryProvider>();
            _state = default(DriveModulePresetLibraryState);
        }

        /// <summary>
        /// Appends the given user and master libraries to their lists.
        /// </summary>
        internal void Initialise( IEnumerable<IUserDriveModulePresetLibraryProvider> userLibs, IEnumerable<IPublicDriveModulePresetLibraryProvider> publicLibs, IEnumerable<IMasterDriveModulePresetLibraryProvider> masterLibs )
        {
            _userLibraries.AddRange( userLibs );
            _masterLibraries.AddRange( masterLibs );
        }

        /// <summary>
        /// Replaces the state under the state lock, which State also takes when reading.
        /// </summary>
        internal void Update(DriveModulePresetLibraryState newState)
        {
            lock (_stateSyncLock)
            {
                _state = newState;
            }
        }

        #region IDiscoveredLibraries Members

        public DriveModulePresetLibraryState State
        {
            get
            {
                lock (_stateSyncLock)
                {
                    return _state;
                }
            }
        }

        /// <summary>
        /// Returns a new list built under the lock, so later adds and removes do not change a list
        /// already handed out.
        /// </summary>
        public IReadOnlyList<IUserDriveModulePresetLibraryProvider> UserLibraries
        {
            get
            {
                lock (_userLibLock)
                {
                    return _userLibraries.ToList();
                }
            }
        }

        /// <summary>
        /// Always raises NotSupportedException because public libraries are not kept here.
        /// </summary>
        public IReadOnlyList<IPublicDriveModulePresetLibraryProvider> PublicLibraries
        {
            get { throw new NotSupportedException(); }
        }

        public IReadOnlyList<IMasterDriveModulePresetLibraryProvider> MasterLibraries
        {
            get
            {
                lock (_masterLibLock)
                {
                    return _masterLibraries.ToList();
                }
            }
        }

        /// <summary>
        /// Both locks are held while the lazy union is turned into a list, because
        /// UnsafeAllLibraries reads the two lists directly.
        /// </summary>
        public IEnumerable<IDriveModulePresetLibraryConnection> AllLibraries
        {
            get
            {
                lock (_masterLibLock)
                {
                    lock (_userLibLock)
                    {
                        return UnsafeAllLibraries.ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Compares FilePath case-insensitively with the invariant culture and returns the first
        /// match, checking masters before users. Returns null when nothing matches.
        /// </summary>
        public IDriveModulePresetLibraryConnection FindByFileName(string filename)
        {
            lock (_masterLibLock)
            {
                lock (_userLibLock)
                {
                    return UnsafeAllLibraries.FirstOrDefault(i => string.Equals(i.FilePath, filename, StringComparison.InvariantCultureIgnoreCase));
                }
            }
           
        }

        /// <summary>
        /// Returns the first library with the given id, checking masters first, or null when none
        /// has it.
        /// </summary>
        public IDriveModulePresetLibraryConnection FindByLibraryId( Guid libraryId )
        {
            lock (_masterLibLock)
            {
                lock (_userLibLock)
                {
                    return UnsafeAllLibraries.FirstOrDefault( i => i.LibraryId == libraryId );
                }
            }
        }

        #endregion

        #region IUpdateDiscoveredLibraries Members

        public void Add( IMasterDriveModulePresetLibraryProvider library )
        {
            lock (_masterLibLock)
            {
                _masterLibraries.Add(library);
            }
        }

        /// <summary>
        /// Raises ArgumentOutOfRangeException when index is below zero or above the current count;
        /// an index equal to the count appends.
        /// </summary>
        public void Insert( int index, IMasterDriveModulePresetLibraryProvider library )
        {
            
            lock (_masterLibLock)
            {
                _masterLibraries.Insert(index, library);
            }
        }

        public void Add( IUserDriveModulePresetLibraryProvider library )
        {
            lock (_userLibLock)
            {
                _userLibraries.Add(library);
            }
        }

        public void Insert( int index, IUserDriveModulePresetLibraryProvider library )
        {
            lock (_userLibLock)
            {
                _userLibraries.Insert(index, library);
            }
        }
        /// <summary>
        /// Removes the first matching entry, and a library that is not in the list is ignored.
        /// </summary>
        public void Remove(IMasterDriveModulePresetLibraryProvider library)
        {
            lock (_masterLibLock)
            {
                _masterLibraries.Remove(library);
            }
        }
        #endregion

        #region IAmendDiscoveredLibraryEntries Members

        public void Remove(IUserDriveModulePresetLibraryProvider library)
        {
            lock (_userLibLock)
            {
                _userLibraries.Remove(library);
            }

        }

        #endregion
        /// <summary>
        /// A lazy union over both lists with masters first; Union keeps only one copy of an entry
        /// present in both. It takes no lock itself, so callers must hold both locks and
        /// materialise the result before releasing them.
        /// </summary>
        private IEnumerable<IDriveModulePresetLibraryConnection> UnsafeAllLibraries
        {
            get
            {
                return _masterLibraries.OfType<IDriveModulePresetLibraryConnection>()
                  .Union( _userLibraries.OfType<IDriveModulePresetLibraryConnection>() );
            }
        }
    }
}
