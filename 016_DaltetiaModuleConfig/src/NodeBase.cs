/*
 * Common base for folder-tree nodes. It holds parent and root links that XML skips, creation and
 * update timestamps that XML writes, an altered flag and the abstract Name. Every property change
 * goes through OnPropertyChanged, which stamps the update time before raising PropertyChanged. The
 * XmlInclude attributes name the three node types XmlSerializer may meet where a NodeBase is
 * declared.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Xml.Serialization;

	[Serializable]
	[XmlInclude(typeof(Folder))]
	[XmlInclude(typeof(RootFolder))]
	[XmlInclude(typeof(DriveModulePresetInfo))]
	public abstract class NodeBase : INotifyPropertyChanged {
		/// <summary>
		/// Because these links are XmlIgnore, they stay null after XML deserialization until code
		/// assigns them.
		/// </summary>
		[XmlIgnore]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Folder _parent;
		[XmlIgnore]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RootFolder _root;
		[XmlAttribute("created")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public DateTime _createdOn;
		[XmlAttribute("updatedon")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public DateTime _lastUpdatedOn;
		private bool _isAltered;

		/// <summary>
		/// The field-targeted NonSerialized keeps event subscribers out of binary serialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			// DateTime.Now gives local time. Each change raised through this method moves the
			// update stamp, including changes to Parent, Root and IsAltered.
			this._lastUpdatedOn = DateTime.Now;
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		[XmlIgnore]
		public Folder Parent {
			get {
				return this._parent;
			}
			internal set {
				if ( this._parent != value ) {
					this._parent = value;
					this.OnPropertyChanged(nameof(Parent));
				}
			}
		}

		[XmlIgnore]
		public RootFolder Root {
			get {
				return _root;
			}
			internal set {
				if ( _root != value ) {
					this._root = value;
					this.OnPropertyChanged(nameof(Root));
				}
			}
		}

		[XmlIgnore]
		public bool IsAltered {
			get {
				return this._isAltered;
			}
			set {
				if ( this._isAltered != value ) {
					this._isAltered = value;
					this.OnPropertyChanged(nameof(IsAltered));
				}
			}
		}

		[XmlIgnore]
		public abstract string Name { get; set; }
	}
}
