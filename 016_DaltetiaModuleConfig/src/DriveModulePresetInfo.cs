/*
 * A preset entry in the folder tree. It writes its id, output count, lock flag, name and slot
 * number as short XML attributes and exposes them through properties that raise PropertyChanged
 * and then notify the root folder when one is set. The lock flag makes the Name, SlotNumber and
 * OutputCount setters throw, but IsLocked itself can always change. Slot assignment goes through
 * HasValidSlot and AssignUnassignedSlot, which reject out-of-range numbers and presets that
 * already hold a slot. MoveTo detaches the entry from its parent's item list and attaches it to
 * another folder under the same root. It raises the removal and addition callbacks in that order.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Xml.Serialization;
	using static Daltetia.ModuleConfig.Properties.Resources;

	using Daltetia.Data;

	[Serializable]
	[DebuggerDisplay("{Name,nq}   {OutputCount,nq}-way   locked:{IsLocked,nq}   Key:{Id,nq}")]
	public sealed class DriveModulePresetInfo : NodeBase, ICloneable, IDeepClonable {
		/// <summary>
		/// These fields are public so XmlSerializer can write them under short names. Writing them
		/// directly, as the clone methods do, skips both the lock check and change notification.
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

		public override string ToString() => $"{this._name} {this._outputCount}-way {(this._isLocked ? "read-only" : string.Empty)}  Key#:{this._id}";

		public NodeBase DeepClone(Folder parent, DateTime creationTime) {
			return new DriveModulePresetInfo {
				_createdOn = this.CreatedOn,
				_id = this.Id,
				_isLocked = this.IsLocked,
				_lastUpdatedOn = this.LastUpdatedOn,
				_name = this.Name,
				_outputCount = this.OutputCount,
				_slotNumber = SlotNumber,
				Parent = parent
			};
		}

		/// <summary>
		/// Unlike DeepClone, this copy gets no Parent.
		/// </summary>
		public object Clone() {
			return new DriveModulePresetInfo {
				_createdOn = this.CreatedOn,
				_id = this.Id,
				_isLocked = this.IsLocked,
				_lastUpdatedOn = this.LastUpdatedOn,
				_name = this.Name,
				_outputCount = this.OutputCount,
				_slotNumber = SlotNumber,
			};
		}

		[XmlIgnore]
		public override string Name {
			get {
				return this._name;
			}
			set {
				// The lock is checked before the comparison, so assigning the unchanged name still
				// throws on a locked preset.
				if ( this._isLocked ) throw new InvalidOperationException();

				if ( this._name != value ) {
					this._name = value;
					this.OnPropertyChanged(nameof(Name));
					// A change calls Root.OnChanged when Root is set.
					this.Root?.OnChanged();
				}
			}
		}

		[XmlIgnore]
		public int SlotNumber {
			get {
				return _slotNumber;
			}
			set {
				if ( IsLocked ) throw new InvalidOperationException();

				if ( _slotNumber != value ) {
					_slotNumber = value;
					OnPropertyChanged(nameof(SlotNumber));
					Root?.OnChanged();
				}
			}
		}
		/// <summary>
		/// Slots are 1-based. With slotCount 8, slots 1 through 8 are valid, while 0 or 9 count as
		/// having no valid slot.
		/// </summary>
		internal bool HasValidSlot(int slotCount) => (SlotNumber >= 1) && (SlotNumber <= slotCount);
		internal void AssignUnassignedSlot(int slotNumber, int slotCount) {
			if ( (slotNumber < 1) || (slotNumber > slotCount) ) throw new ArgumentOutOfRangeException(nameof(slotNumber));

			// A preset that already holds a valid slot is refused, and the exception's Data
			// records its name and current slot.
			if ( this.HasValidSlot(slotCount) ) {
				InvalidOperationException ex = new InvalidOperationException(SlotAlreadyAssignedExMsg);
				ex.Data[PresetNameDataKey] = this._name;
				ex.Data[SlotNumberDataKey] = _slotNumber;

				throw ex;
			}

			// The value goes to the field, not the SlotNumber setter, so assignment works even on
			// a locked preset.
			_slotNumber = slotNumber;

			this.OnPropertyChanged(nameof(this.SlotNumber));
			this.Root?.OnChanged();
		}

		public void MoveTo(Folder destinationFolder, string newName) {
			// Both checks run before anything changes, so a rejected move leaves the tree as it
			// was. Any locked folder on the destination's path blocks the move.
			if ( this.Root != destinationFolder.Root ) throw new InvalidOperationException();
			if ( destinationFolder.Path.Any(f => f.IsLocked) ) throw new InvalidOperationException();

			var oldFolder = this.Parent;

			// Each item list is locked only around its own mutation, and the folder callbacks run
			// outside those locks.
			lock ( oldFolder._subItems ) {
				oldFolder._subItems.Remove(this);
			}

			oldFolder.OnPresetRemoved(this);

			// The name is written to the field, so it bypasses the Name setter's lock check and
			// notification. The Root.OnChanged call at the end reports the move as a whole.
			this._name = newName;

			lock ( destinationFolder._subItems ) {
				destinationFolder._subItems.Add(this);
			}

			// Parent switches after the preset joins the destination list and before OnPresetAdded
			// runs.
			this.Parent = destinationFolder;

			destinationFolder.OnPresetAdded(this);

			this.Root.OnChanged();
		}

		[XmlIgnore]
		public bool IsLocked {
			get {
				return this._isLocked;
			}
			// This setter has no lock check, so a locked preset can always be unlocked.
			set {
				if ( this._isLocked != value ) {
					this._isLocked = value;
					this.OnPropertyChanged(nameof(IsLocked));
					this.Root?.OnChanged();
				}
			}
		}

		[XmlIgnore]
		public int OutputCount {
			get {
				return this._outputCount;
			}
			set {
				if ( this._isLocked ) throw new InvalidOperationException();

				if ( this._outputCount != value ) {
					this._outputCount = value;
					this.OnPropertyChanged(nameof(OutputCount));
					this.Root?.OnChanged();
				}
			}
		}

		/// <summary>
		/// Id has no setter; it comes only from the serialized field or a clone.
		/// </summary>
		[XmlIgnore]
		public int Id {
			get {
				return this._id;
			}
		}

		[XmlIgnore]
		public DateTime CreatedOn {
			get {
				return this._createdOn;
			}
		}

		[XmlIgnore]
		public DateTime LastUpdatedOn {
			get {
				return this._lastUpdatedOn;
			}
		}
	}
}
