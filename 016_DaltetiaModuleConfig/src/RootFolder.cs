/*
 * Acts as the top node of a folder tree: it sets itself as Root, carries the library connection in
 * Provider, and raises its own Changed and SubItemsRemoved events, which are left out of
 * serialization. BeginBatch and EndBatch hold a lazily created monitor and a nesting depth, so
 * that changes made during a batch collapse into one Changed event when the outermost batch ends.
 * Clone builds a new root with copied metadata and cloned sub-items. SubItemAtPath walks
 * '/'-separated folder names down from the root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig
{
    [DebuggerDisplay("{_name,nq} [ROOT] {_subItems.Count,nq} item(s) [{typeof(RootFolder).FullName}]")]
    [Serializable]
    public sealed class RootFolder : Folder, ICloneable
    {
        #region Properties

        /// <summary>
        /// When false, OnChanged raises nothing, even for a change deferred by a batch.
        /// </summary>
        [XmlIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _isOnChangedEnable;

        /// <summary>
        /// Not serialized, so after deserialization it is null and ProviderLock creates a new one
        /// on first use.
        /// </summary>
        [XmlIgnore]
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object? _providerLock;

        private object ProviderLock
        {
            get
            {
                // CompareExchange installs the new object only if the field is still null, so
                // threads racing here all end up locking the same object.
                if (_providerLock is null)
                    Interlocked.CompareExchange(ref _providerLock, new object(), null);

                return _providerLock;
            }
        }

        [XmlIgnore]
        [field: NonSerialized]
        public IDriveModulePresetLibraryConnection? Provider { get; internal set; }

        /// <summary>
        /// Counts nested BeginBatch calls that have not yet been ended; OnChanged defers while it
        /// is above zero.
        /// </summary>
        [XmlIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile int _onChangedSuppressDepth;

        /// <summary>
        /// Records that a change arrived during a batch, so EndBatch can raise it once.
        /// </summary>
        [XmlIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _pendingOnChanged;
        #endregion Properties

        public RootFolder()
        {
            _isOnChangedEnable = true;
            Name = "default";
            Parent = null;
            // The root points at itself, so walking up Root from any node in the tree ends here.
            Root = this;
        }

        /// <summary>
        /// Because this hides rather than overrides ToString, callers typed as object or Folder get
        /// the base version. The lock on _subItems keeps Count steady while the text is built.
        /// </summary>
        public new string ToString()
        {
            lock (_subItems)
            {
                return $"{_name} [ROOT] {(_isLocked ? "locked" : string.Empty)}  {_subItems.Count} item(s)";
            }
        }

        #region events

        [field: NonSerialized]
        public new event EventHandler? Changed;
        [field: NonSerialized]
        public event EventHandler<SubItemsChangedEventArgs>? SubItemsRemoved;

        internal void OnChanged()
        {
            // Inside a batch the change is only recorded, so many edits produce a single event
            // later.
            if (_onChangedSuppressDepth > 0)
            {
                _pendingOnChanged = true;
                return;
            }

            if (_isOnChangedEnable)
                Changed?.Invoke(this, EventArgs.Empty);
        }

        [XmlIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsBatchActive => _onChangedSuppressDepth > 0;

        /// <summary>
        /// Monitor is re-entrant and tied to a thread, so nesting on one thread is allowed, but
        /// every call must be matched by EndBatch on the same thread.
        /// </summary>
        public void BeginBatch()
        {
            Monitor.Enter(ProviderLock);
            _onChangedSuppressDepth++;
        }

        public void EndBatch()
        {
            // An unmatched EndBatch returns without touching the monitor.
            if (_onChangedSuppressDepth <= 0)
                return;

            _onChangedSuppressDepth--;
            // Only the outermost EndBatch fires. For example, Begin, Begin, a change, End leaves
            // depth 1 and nothing fires; the next End reaches 0 and raises Changed once.
            var fire = _onChangedSuppressDepth == 0 && _pendingOnChanged;
            if (fire)
                _pendingOnChanged = false;

            // The lock is released before OnChanged, so Changed handlers run outside it.
            Monitor.Exit(ProviderLock);

            if (fire)
                OnChanged();
        }

        internal void OnSubItemsRemoved(Folder folder, IEnumerable<NodeBase> subItems)
        {
            SubItemsRemoved?.Invoke(this, new SubItemsChangedEventArgs(folder, subItems));
        }

        #endregion events


        #region Methods

        /// <summary>
        /// The clone is built through the constructor, so Provider and event handlers are not
        /// carried over. Sub-items from CopyOfType&lt;ICloneable&gt; are each cloned and cast to
        /// NodeBase.
        /// </summary>
        public object Clone()
        {
            var clone = new RootFolder
            {
                _isOnChangedEnable = _isOnChangedEnable,
                _isLocked = IsLocked,
                _createdOn = CreatedOn,
                _lastUpdatedOn = LastUpdatedOn,
                _name = Name,
                _subItems = new List<NodeBase>()
            };

            var duplSubItems = this.CopyOfType<ICloneable>().Select(f => f.Clone()).Cast<NodeBase>().ToList();

            lock (clone._subItems)
            {
                clone._subItems.AddRange(duplSubItems);
            }

            return clone;
        }

        /// <summary>
        /// Resolves a sub-item by walking the folder tree along <paramref name="path"/>.
        /// </summary>
        /// <param name="path">
        /// Path relative to this root folder, with components separated by <c>/</c>.
        /// A path that walks as far as it can — but stops at a folder-name miss — returns
        /// the deepest folder found.
        /// </param>
        /// <returns>
        /// The last sub-item that resolved along the path.
        /// </returns>
        public NodeBase SubItemAtPath(string path)
        {
            // Only folders are matched, at most one per component, and the first folder with that
            // name wins.
            var pathComponents = path.Split('/');
            var currFolder = (Folder)this;
            foreach (var folderName in pathComponents)
            {
                var subFolder = currFolder.SubItems.OfType<Folder>().FirstOrDefault(f => f.Name == folderName);

                // After a miss the walk stops, even if later components would match. For example,
                // "A/X/C" under A returns A. A leading '/' gives an empty first component, which
                // returns this root unless some folder has an empty name.
                if (subFolder is null)
                    break;

                currFolder = subFolder;
            }

            return currFolder;
        }

        #endregion
    }
}
