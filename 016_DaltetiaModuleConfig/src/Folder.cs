#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using static Daltetia.ModuleConfig.Properties.Resources;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Base for the targets an import can aim at. The constructor is protected, so only subclasses
    /// can be created.
    /// </summary>
    public abstract class ImportIntentionBase
    {
        protected ImportIntentionBase()
        {
        }
    }

    public sealed class InsertIntoFolderTarget
        : ImportIntentionBase
    {
    }

    public sealed class InstallAsLibraryTarget
        : ImportIntentionBase
    { }

    /// <summary>
    /// Result of checking whether a folder conversion may go ahead. The setters are internal.
    /// </summary>
    public sealed class FolderConversionPoliciesResult
    {
        /// <summary>
        /// Returns a value indicating whether the import operation is allowed to commence.
        /// </summary>
        public bool IsNoViolations 
        {
            get; 
            internal set;
        }

        /// <summary>
        /// Returns collection of human readable strings describing the detected policy violations.
        /// </summary>
        public IReadOnlyList<string> PolicyViolations 
        { 
            get; 
            internal set; 
        }
    }

    /// <summary>
    /// A folder of a preset library tree. It holds presets and subfolders in _subItems, whose lock
    /// guards every change. Each change raises the matching event and marks the root as changed. A
    /// locked folder refuses renames, additions and removals with an UnauthorizedAccessException
    /// whose Data names the folder and the item.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{_name,nq} {_subItems.Count,nq} item(s) locked:{_isLocked,nq} device:{_isDeviceFolder,nq}")]
    public class Folder : NodeBase, ICloneable, IDeepClonable
    {
        [XmlAttribute("name")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string _name = string.Empty;

        [XmlAttribute("readonly")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool _isLocked;

        [XmlAttribute("device")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool _isDeviceFolder;

        [XmlArray("items")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<NodeBase> _subItems = new List<NodeBase>();

        /// <summary>
        /// Notifications of the NoCommit changes, held until Commit raises them.
        /// </summary>
        [NonSerialized]
        private List<Action>? _uncommitted;

        [field: NonSerialized]
        public event EventHandler<PresetAddedEventArgs>? PresetAdded;

        [field: NonSerialized]
        public event EventHandler<PresetRemovedEventArgs>? PresetRemoved;

        [field: NonSerialized]
        public event EventHandler<FolderAddedEventArgs>? FolderAdded;

        [field: NonSerialized]
        public event EventHandler<FolderRemovedEventArgs>? FolderRemoved;

        [field: NonSerialized]
        public event EventHandler<OrderChangedEventArgs>? OrderChanged;

        [XmlIgnore]
        public override string Name
        {
            get => _name;
            set
            {
                if (_isLocked)
                    throw LockedFolderException(CannotRenameLockedFolderExMsg);

                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                    Root?.OnChanged();
                }
            }
        }

        [XmlIgnore]
        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    OnPropertyChanged(nameof(IsLocked));
                    Root?.OnChanged();
                }
            }
        }

        /// <summary>
        /// A device folder mirrors a device's preset memory: one preset per slot, no subfolders.
        /// </summary>
        [XmlIgnore]
        public bool IsDeviceFolder
        {
            get => _isDeviceFolder;
            set
            {
                if (_isDeviceFolder != value)
                {
                    _isDeviceFolder = value;
                    OnPropertyChanged(nameof(IsDeviceFolder));
                    Root?.OnChanged();
                }
            }
        }

        [XmlIgnore]
        public DateTime CreatedOn => _createdOn;

        [XmlIgnore]
        public DateTime LastUpdatedOn => _lastUpdatedOn;

        /// <summary>
        /// A copy taken under the lock, so it does not follow later changes.
        /// </summary>
        [XmlIgnore]
        public IReadOnlyList<NodeBase> SubItems
        {
            get
            {
                lock (_subItems)
                {
                    return _subItems.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// The folders from the top of the tree down to this one, this one last.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Folder> Path
        {
            get
            {
                var path = new List<Folder>();
                for (var folder = this; folder != null; folder = folder.Parent)
                    path.Insert(0, folder);

                return path;
            }
        }

        internal List<T> CopyOfType<T>()
        {
            lock (_subItems)
            {
                return _subItems.OfType<T>().ToList();
            }
        }

        public void AddPreset(string name, int outputCount, int id, int slotNumber = 0)
        {
            if (_isLocked)
                throw LockedFolderException(CannotAddPresetToLockedFolderExMsg, (PresetNameDataKey, name), (PresetIdDataKey, id));

            var now = DateTime.Now;
            var preset = new DriveModulePresetInfo
            {
                _createdOn = now,
                _lastUpdatedOn = now,
                _id = id,
                _name = name,
                _outputCount = outputCount,
                _slotNumber = slotNumber,
                Parent = this,
                Root = Root
            };

            lock (_subItems)
            {
                _subItems.Add(preset);
            }

            OnPresetAdded(preset);
            Root?.OnChanged();
        }

        /// <summary>
        /// With deferNotification the folder is in the tree at once, but FolderAdded waits for
        /// NotifyFolderAdded, e.g. until a device folder has been filled.
        /// </summary>
        public Folder AddFolder(string name, bool deferNotification = false)
        {
            if (_isLocked)
                throw LockedFolderException(CannotInsertItemsIntoLockedFolderExMsg, (SubFolderNameDataKey, name));

            var now = DateTime.Now;
            var folder = new Folder
            {
                _createdOn = now,
                _lastUpdatedOn = now,
                _name = name,
                Parent = this,
                Root = Root
            };

            lock (_subItems)
            {
                _subItems.Add(folder);
            }

            if (!deferNotification)
                NotifyFolderAdded(folder);

            Root?.OnChanged();
            return folder;
        }

        public void NotifyFolderAdded(Folder folder)
        {
            FolderAdded?.Invoke(this, new FolderAddedEventArgs { Folder = folder });
        }

        /// <summary>
        /// An item that is not in this folder is ignored.
        /// </summary>
        public void Remove(NodeBase item)
        {
            if (_isLocked)
                throw item is Folder
                    ? LockedFolderException(CannotRemoveItemFromLockedFolderExMsg, (ActionDataKey, SubfolderRemovalActionDataValue), (SubFolderNameDataKey, item.Name))
                    : LockedFolderException(CannotRemoveItemFromLockedFolderExMsg, (ActionDataKey, PresetRemovalActionDataValue), (PresetNameDataKey, item.Name));

            bool removed;
            lock (_subItems)
            {
                removed = _subItems.Remove(item);
            }

            if (!removed)
                return;

            OnRemoved(new[] { item });
            Root?.OnChanged();
        }

        public void RemoveAll(IEnumerable<NodeBase> items)
        {
            if (_isLocked)
                throw LockedFolderException(CannotRemoveItemFromLockedFolderExMsg, (ActionDataKey, MultiplePresetsRemovalActionDataValue));

            var removed = new List<NodeBase>();
            lock (_subItems)
            {
                foreach (var item in items)
                {
                    if (_subItems.Remove(item))
                        removed.Add(item);
                }
            }

            if (!removed.Any())
                return;

            OnRemoved(removed);
            Root?.OnChanged();
        }

        /// <summary>
        /// Takes out the preset with this name and slot; its notification waits for Commit.
        /// </summary>
        public void RemoveNoCommit(string name, int slotNumber)
        {
            if (_isLocked)
                throw LockedFolderException(CannotRemoveItemFromLockedFolderExMsg, (ActionDataKey, PresetRemovalActionDataValue), (PresetNameDataKey, name), (SlotNumberDataKey, slotNumber));

            lock (_subItems)
            {
                var preset = _subItems.OfType<DriveModulePresetInfo>().FirstOrDefault(p => p.Name == name && p.SlotNumber == slotNumber);
                if (preset is null)
                    return;

                _subItems.Remove(preset);
                Uncommitted.Add(() => OnRemoved(new[] { preset }));
            }
        }

        /// <summary>
        /// Puts a new preset in the place of the one in the slot; the notifications wait for
        /// Commit. The slot must hold a preset.
        /// </summary>
        public void ReplacePresetNoCommit(string name, int outputCount, int id, int slotNumber, DateTime createdOn)
        {
            if (slotNumber < 1)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), SlotNumberOutsideAllowableRangeExMsg);

            if (_isLocked)
                throw LockedFolderException(CannotInsertItemsIntoLockedFolderExMsg, (PresetNameDataKey, name), (PresetIdDataKey, id), (SlotNumberDataKey, slotNumber));

            var preset = new DriveModulePresetInfo
            {
                _createdOn = createdOn,
                _id = id,
                _name = name,
                _outputCount = outputCount,
                _slotNumber = slotNumber,
                Parent = this,
                Root = Root
            };

            lock (_subItems)
            {
                var replaced = _subItems.OfType<DriveModulePresetInfo>().FirstOrDefault(p => p.SlotNumber == slotNumber);
                if (replaced is null)
                {
                    var ex = new InvalidOperationException(NoPresetFoundInSlotToReplaceExMsg);
                    ex.Data[FolderNameDataKey] = _name;
                    ex.Data[SlotNumberDataKey] = slotNumber;
                    throw ex;
                }

                // The new preset keeps the place of the old one in the folder's order.
                _subItems[_subItems.IndexOf(replaced)] = preset;
                Uncommitted.Add(() => OnRemoved(new[] { replaced }));
                Uncommitted.Add(() => OnPresetAdded(preset));
            }
        }

        /// <summary>
        /// Raises the notifications of the NoCommit changes, in their order, and marks the root as
        /// changed.
        /// </summary>
        public void Commit()
        {
            List<Action>? pending;
            lock (_subItems)
            {
                pending = _uncommitted;
                _uncommitted = null;
            }

            pending?.ForEach(notify => notify());
            Root?.OnChanged();
        }

        public void Sort(IComparer<NodeBase> comparer)
        {
            List<NodeBase> order;
            lock (_subItems)
            {
                _subItems.Sort(comparer);
                order = _subItems.ToList();
            }

            OrderChanged?.Invoke(this, new OrderChangedEventArgs { Items = order });
            Root?.OnChanged();
        }

        /// <summary>
        /// Same rules as moving a preset: same Root, no locked folder on the destination Path,
        /// which must not run through this folder either.
        /// </summary>
        public void MoveTo(Folder destinationFolder, string newName)
        {
            if (Root != destinationFolder.Root)
                throw new InvalidOperationException();

            if (destinationFolder.Path.Any(f => f.IsLocked || f == this))
                throw new InvalidOperationException();

            var oldFolder = Parent;

            lock (oldFolder._subItems)
            {
                oldFolder._subItems.Remove(this);
            }

            oldFolder.FolderRemoved?.Invoke(oldFolder, new FolderRemovedEventArgs { Folder = this });

            // Written to the field, so no Name notification or lock check.
            _name = newName;

            lock (destinationFolder._subItems)
            {
                destinationFolder._subItems.Add(this);
            }

            Parent = destinationFolder;
            destinationFolder.NotifyFolderAdded(this);

            Root.OnChanged();
        }

        /// <summary>
        /// The copy gets creationTime as its dates and is added to parent, if one is given. Its
        /// presets keep their Ids.
        /// </summary>
        public NodeBase DeepClone(Folder parent, DateTime creationTime)
        {
            var clone = CloneTree(parent, creationTime);

            if (parent != null)
            {
                lock (parent._subItems)
                {
                    parent._subItems.Add(clone);
                }
            }

            return clone;
        }

        private Folder CloneTree(Folder? parent, DateTime creationTime)
        {
            var clone = new Folder
            {
                _createdOn = creationTime,
                _lastUpdatedOn = creationTime,
                _name = _name,
                _isLocked = _isLocked,
                _isDeviceFolder = _isDeviceFolder,
                Parent = parent
            };

            foreach (var item in CopyOfType<NodeBase>())
                clone._subItems.Add(item is Folder folder ? folder.CloneTree(clone, creationTime) : ((IDeepClonable)item).DeepClone(clone, creationTime));

            return clone;
        }

        /// <summary>
        /// Like RootFolder.Clone: fields and cloned sub-items, no Parent, Root or handlers.
        /// </summary>
        public object Clone()
        {
            var clone = new Folder
            {
                _createdOn = CreatedOn,
                _lastUpdatedOn = LastUpdatedOn,
                _name = _name,
                _isLocked = _isLocked,
                _isDeviceFolder = _isDeviceFolder
            };

            clone._subItems.AddRange(CopyOfType<ICloneable>().Select(i => i.Clone()).Cast<NodeBase>());
            return clone;
        }

        internal void OnPresetAdded(DriveModulePresetInfo preset)
        {
            PresetAdded?.Invoke(this, new PresetAddedEventArgs { PresetInfo = preset });
        }

        internal void OnPresetRemoved(DriveModulePresetInfo preset)
        {
            PresetRemoved?.Invoke(this, new PresetRemovedEventArgs { PresetInfo = preset });
        }

        private List<Action> Uncommitted => _uncommitted ??= new List<Action>();

        private void OnRemoved(IReadOnlyCollection<NodeBase> items)
        {
            foreach (var item in items)
            {
                if (item is Folder folder)
                    FolderRemoved?.Invoke(this, new FolderRemovedEventArgs { Folder = folder });
                else if (item is DriveModulePresetInfo preset)
                    OnPresetRemoved(preset);
            }

            Root?.OnSubItemsRemoved(this, items);
        }

        private UnauthorizedAccessException LockedFolderException(string message, params (string Key, object Value)[] data)
        {
            var ex = new UnauthorizedAccessException(message);
            ex.Data[FolderNameDataKey] = _name;
            foreach (var (key, value) in data)
                ex.Data[key] = value;

            return ex;
        }
    }
}
