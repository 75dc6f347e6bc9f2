/*
 * Represents a preset in a folder tree. Its id, output count, lock flag, name and slot number live
 * in public fields that are written as XML attributes, and properties wrap those fields to guard
 * and announce changes. The Name, SlotNumber and OutputCount setters throw while the preset is
 * locked. A real change raises PropertyChanged and then calls OnChanged on the Root, if there is
 * one. MoveTo takes the preset out of its parent folder's item list and adds it to another
 * folder's list, locking each list, and raises the removal and addition events on both folders.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("{Name,nq}   {OutputCount,nq}-way   locked:{IsLocked,nq}   Key:{Id,nq}")]
    public sealed class DriveModulePresetInfo 
        : NodeBase, ICloneable, IDeepClonable
    {
        /// <summary>
        /// XmlSerializer handles only public members, so these fields are public. Writing them
        /// directly skips the lock check and the notifications that the properties add.
        /// </summary>
        [XmlAttribute("id")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int _id;

        [XmlAttribute("chans")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int _outputCount;

        [XmlAttribute("readonly")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool _isLocked;

        [XmlAttribute("name")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string _name;

        [XmlAttribute("slotNumber")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int _slotNumber;

        /// <summary>
        /// A locked preset named Main with 3 outputs and id 7 gives "Main 3-way read-only  Key#:7".
        /// When unlocked, the read-only text is left out.
        /// </summary>
        public override string ToString() =>
            $"{this._name} {this._outputCount}-way {(this._isLocked ? "read-only" : string.Empty)}  Key#:{this._id}";

        /// <summary>
        /// The copy gets parent as its Parent, but this method does not add it to parent's items;
        /// Folder's tree cloning does that. The copy keeps the source's CreatedOn and
        /// LastUpdatedOn.
        /// </summary>
        public NodeBase DeepClone(Folder parent, DateTime creationTime)
        {
            // The fields are assigned directly, so a locked source copies without tripping the
            // setters' lock checks and without raising notifications.
            return new DriveModulePresetInfo()
            {
                _createdOn = CreatedOn,
                _id = Id,
                _isLocked = IsLocked,
                _lastUpdatedOn = LastUpdatedOn,
                _name = Name,
                _outputCount = OutputCount,
                _slotNumber = SlotNumber,
                Parent = parent
            };
        }

        /// <summary>
        /// Makes the same field copy as DeepClone, but sets no Parent.
        /// </summary>
        public object Clone()
        {
            return new DriveModulePresetInfo()
            {
                _createdOn = CreatedOn,
                _id = Id,
                _isLocked = IsLocked,
                _lastUpdatedOn = LastUpdatedOn,
                _name = Name,
                _outputCount = OutputCount,
                _slotNumber = SlotNumber
            };
        }

        [XmlIgnore]
        public override string Name
        {
            get => _name;
            set
            {
                // The lock is checked before the values are compared, so even assigning the
                // current name to a locked preset throws.
                if (_isLocked)
                    throw new InvalidOperationException();

                // An unchanged value raises nothing and leaves the root unmarked.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                    // When Root is null, only PropertyChanged is raised.
                    Root?.OnChanged();
                }
            }
        }

        [XmlIgnore]
        public int SlotNumber
        {
            get
            {
                return _slotNumber;
            }
            set
            {
                // Same lock rule as Name: any assignment to a locked preset throws, whether or not
                // the value is equal.
                if (_isLocked)
                    throw new InvalidOperationException();

                if (_slotNumber != value)
                {
                    _slotNumber = value;
                    OnPropertyChanged(nameof(SlotNumber));
                    Root?.OnChanged();
                }
            }
        }

        /// <summary>
        /// Moves the preset to a new parent folder.
        /// </summary>
        /// <param name="destinationFolder"></param>
        /// <param name="newName"></param>
        /// <exception cref="System.InvalidOperationException" />
        public void MoveTo(Folder destinationFolder, string newName)
        {
            // Comparing Root keeps the move inside one tree.
            if (Root != destinationFolder.Root)
                throw new InvalidOperationException();

            // Path ends with the destination itself, so a locked destination or any locked
            // ancestor blocks the move.
            if (destinationFolder.Path.Any(f => f.IsLocked))
                throw new InvalidOperationException();

            // The preset must have a parent, since that parent's item list is locked and changed
            // next.
            var oldParentFolder = Parent;

            lock (oldParentFolder._subItems)
            {
                oldParentFolder._subItems.Remove(this);
            }
            
            // The event is raised after the lock is released, so handlers do not run while the
            // list is held.
            oldParentFolder.OnPresetRemoved(this);

            // The name is written to the field rather than through the Name setter, so no
            // PropertyChanged is raised for it.
            this._name = newName;

            lock (destinationFolder._subItems)
            {
                destinationFolder._subItems.Add(this);
            }

            // Parent is set after the preset is in the new list and before PresetAdded is raised,
            // so handlers already see the new parent.
            this.Parent = destinationFolder;
            destinationFolder.OnPresetAdded(this);

            // Root is used without a null check, so the preset must belong to a tree.
            Root.OnChanged();
        }

        [XmlIgnore]
        public bool IsLocked
        {
            get
            {
                return _isLocked;
            }
            set
            {
                // Unlike the other setters, this one has no lock check, which makes it the way to
                // unlock a preset.
                if (_isLocked != value)
                {
                    _isLocked = value;
                    OnPropertyChanged(nameof(IsLocked));
                    Root?.OnChanged();
                }
            }
        }

        [XmlIgnore]
        public int OutputCount
        {
            get => _outputCount;
            set
            {
                // Same lock rule as Name and SlotNumber.
                if (_isLocked)
                    throw new InvalidOperationException();

                if (_outputCount != value)
                {
                    _outputCount = value;
                    OnPropertyChanged(nameof(OutputCount));
                    Root?.OnChanged();
                }
            }
        }

        /// <summary>
        /// Id has no setter. It is set only through _id, at creation or by XML.
        /// </summary>
        [XmlIgnore]
        public int Id => _id;

        /// <summary>
        /// These dates read fields inherited from NodeBase and have no setter here.
        /// </summary>
        [XmlIgnore]
        public DateTime CreatedOn => _createdOn;

        [XmlIgnore]
        public DateTime LastUpdatedOn => _lastUpdatedOn;
    }
}
