/*
 * Presents one GroupModel as a bindable explorer item. Name, color, mute, gain and delay are
 * mirrored in both directions, while member counts, participation and activation are read from the
 * model and re-announced when it raises events. Init must run before any model-backed property is
 * read: it copies the model's values, builds the gain and delay dial cursors, then subscribes to
 * model events. UI edits pass through filter policies and are written to the model; model events
 * update backing fields, with _syncingFromModel keeping those updates from being written back.
 * Dragging snaps the position to the view grid and stores it on the model.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using Daltetia.Core.Behaviors;
using Daltetia.Core.Converters;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.TuneDriveModules.Explorer.Module.Properties;
using Daltetia.Session;
using GroupParticipationLevel = Daltetia.Host.Infrastructure.Providers.GroupParticipationLevel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    /// <summary>
    /// NonShared creation gives each import its own instance, so every group gets a separate view
    /// model.
    /// </summary>
    [Export(typeof(GroupViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("{Name} - Group #{GroupNumber} Members:{MemberCount} Offline:{OfflineMemberCount} Dormant:{DormantMemberCount}")]
    internal sealed class GroupViewModel : ExplorerItemViewModelBase, IDisposable
    {
        string _color;
        string _name;
        bool _isReady;
        bool _isOpen;
        int  _groupNumber;
        bool _isMuted;
        double _gain;
        IDoubleFilterPolicy _gainFilter;
        IDoubleFilterPolicy _delayFilter;
        string _displayDelayTime;
        readonly DelayTimeDisplayConverter _displayDelayTimeConverter;
        /// <summary>
        /// True while a value coming from the model is being applied, so the Gain setter and the
        /// delay cursor setter skip writing it back to the model.
        /// </summary>
        bool _syncingFromModel;
        bool _disposed = false;

        public GroupViewModel()
        {
            _displayDelayTimeConverter = new DelayTimeDisplayConverter();
            // The event is static, so this instance stays referenced by it until Dispose
            // unsubscribes.
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;
        }

        void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of display units or ambient temperature re-renders the delay text;
            // other session properties are ignored.
            if (e.PropertyName == nameof(CurrentSessionConfiguration.DelayDisplayUnits)
                || e.PropertyName == nameof(CurrentSessionConfiguration.AmbientTemperature))
            {
                RefreshDisplayDelayTime();
            }
        }

        void RefreshDisplayDelayTime()
        {
            // The static session event can fire before Init has set Subject, so there is nothing
            // to render yet.
            if (Subject == null) return;
            SetProperty(ref _displayDelayTime, _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(Subject.DelayTime,
                CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                CurrentSessionConfiguration.AmbientTemperature), nameof(DisplayDelayTime));
        }

        public DoubleDialCursorProvider GainDialCursor { get; private set; }
        public DoubleDialCursorProvider DelayTimeCursor { get; private set; }
        /// <summary>
        /// These members read Subject directly, so they throw if bound before Init has assigned it.
        /// </summary>
        public int MemberCount => Subject.MemberCount;
        public int OfflineMemberCount => Subject.OfflineMemberCount;
        public bool HasOfflineMembers => Subject.OfflineMemberCount > 0;
        public int DormantMemberCount => Subject.DormantMemberCount;
        /// <summary>
        /// The online count is derived as MemberCount minus OfflineMemberCount: for example, 5
        /// members with 2 offline give 3 online.
        /// </summary>
        public string MembersTooltip
            => string.Format(UxResources.MembersBadgeTooltip,
                Subject.Members.Count,
                Subject.MemberCount - Subject.OfflineMemberCount,
                Subject.OfflineMemberCount,
                Subject.DormantMemberCount);
        public int GroupNumber => Subject.GroupNumber;
        public string Name
        {
            get => _name;
            set
            {
                // The model is written only when the value actually changes; model-side renames
                // arrive through Subject_NameChanged, which sets the field without calling this
                // setter.
                if (SetProperty(ref _name, value))
                {
                    Subject.Name = value;
                }
            }
        }

        public bool IsReady
        {
            get => _isReady;
            private set => SetProperty(ref _isReady, value);
        }
        
        public GroupParticipationLevel ParticipationLevel => Subject.ParticipationLevel;

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                // Unlike the other editable properties, this state is kept in the view model only
                // and is not pushed to the model.
                SetProperty(ref _isOpen, value);
            }
        }

        public string Color
        {
            get => _color;
            set
            {
                if (SetProperty(ref _color, value))
                {
                    Subject.Color = value;
                }
            }
        }
        
        public bool IsActivated => Subject.IsActivated;
        
        #region Movement

        /// <summary>
        /// Snaps the accumulated position to the nearest grid cell on each move. With a cell width
        /// of 10, a current X of 23 and a vector X of 4, 27 / 10 = 2.7 rounds to 3, so X becomes
        /// 30. Math.Round rounds midpoints to the even number, so 2.5 cells becomes 2. A
        /// zero-length vector returns before any snapping or model write.
        /// </summary>
        public override void Move(Vector vector, double width, double height)
        {
            if (vector.LengthSquared == 0) return;
            var snapCellWidth = TuneViewGrid.SnapCellWidth;
            var snapCellHeight = TuneViewGrid.SnapCellHeight;
            var cx = System.Math.Round((_currentPosition.X + vector.X) / snapCellWidth) * snapCellWidth;
            var cy = System.Math.Round((_currentPosition.Y + vector.Y) / snapCellHeight) * snapCellHeight;

            // The snapped value replaces the current position, so the next Move adds its vector to
            // the snapped point rather than to the raw one.
            _currentPosition.X = cx;
            _currentPosition.Y = cy;
            Y = cy;
            X = cx;

            Subject.Position = new Point(_currentPosition.X, _currentPosition.Y);
        }
        
        public override void Released()
        {
            // Stores the current X and Y without snapping.
            Subject.Position = new Point(X, Y);
        }

        /// <summary>
        /// Snaps the current position to the grid and then shifts it by -3 on each axis. With a
        /// cell size of 10 and X of 27, 2.7 rounds to 3, so 30 - 3 gives 27. Releasing again leaves
        /// 27 unchanged.
        /// </summary>
        public override void Released(double width, double height)
        {
            var snapCellWidth = TuneViewGrid.SnapCellWidth;
            var snapCellHeight = TuneViewGrid.SnapCellHeight;
            var centeredCenterXOfGroup = -3;
            var centeredCenterYOfGroup = -3;
            var cx = System.Math.Round(_currentPosition.X / snapCellWidth) * snapCellWidth + centeredCenterXOfGroup;
            var cy = System.Math.Round(_currentPosition.Y / snapCellHeight) * snapCellHeight + centeredCenterYOfGroup;

            _currentPosition.X = cx;
            _currentPosition.Y = cy;
            X = cx;
            Y = cy;

            Subject.Position = new Point(cx, cy);
        }

        #endregion

        public void ResetGroupName()
        {
            // Builds the name from the group number captured in Init and goes through the Name
            // setter, so the model is updated if the name differs.
            Name = $"Group {_groupNumber}";
        }

        #region Events

        void Subject_NameChanged(object sender, GroupNameChangedEventArgs e)
        {
            // Writes the field directly rather than going through Name, so a rename coming from
            // the model is not written back to it.
            if (_name == e.NewName) return;
            _name = e.NewName;
            RaisePropertyChanged(nameof(Name));
        }

        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                if (SetProperty(ref _isMuted, value))
                {
                    Subject.IsMuted = value;
                }
            }
        }
        
        public double Gain
        {
            get => _gain;
            set
            {
                // The value is filtered before comparison, so an input that filters to the current
                // gain raises no notification and makes no model write.
                var filteredValue = _gainFilter.Parse(value);
                if (SetProperty(ref _gain, filteredValue) && !_syncingFromModel)
                {
                    Subject.Gain = filteredValue;
                }
            }
        }

        public string DisplayDelayTime
        {
            get => _displayDelayTime;
            set
            {
                // Parses the text as a delay in the session's current units and temperature,
                // converts it to milliseconds, and filters it.
                var delayInMs = _displayDelayTimeConverter.ConvertToMilliseconds(value,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature);
                var filteredValue = _delayFilter.Parse(delayInMs);
                // The model is written even when the value is unchanged, unless a model-driven
                // sync is in progress.
                if (!_syncingFromModel) Subject.DelayTime = filteredValue;
                // The filtered value is converted back to display units, so the text shows the
                // normalised value rather than what was typed.
                SetProperty(ref _displayDelayTime, _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(filteredValue,
                    CurrentSessionConfiguration.DelayDisplayUnits.ToString(),
                    CurrentSessionConfiguration.AmbientTemperature));
            }
        }
        
        #endregion

        protected override void UpdatePosition(Point position)
        {
            Subject.Position = position;
        }

        void Subject_MuteChanged(object sender, EventArgs e)
        {
            _isMuted = Subject.IsMuted;
            RaisePropertyChanged(nameof(IsMuted));
        }
        void Group_GainChanged(object sender, EventArgs e)
        {
            // The model event is marshalled through the GUI invoker, and the sync flag ensures any
            // Gain assignment made while it is set does not write back to the model.
            SafeGuiInvoker.TryInvoke(() =>
            {
                _syncingFromModel = true;
                try
                {
                    // The setter is bypassed and the model's value is stored unfiltered.
                    _gain = ((GroupModel)sender).Gain;
                    GainDialCursor.Situate();
                    RaisePropertyChanged(nameof(Gain));
                }
                finally { _syncingFromModel = false; }
            }, true);
        }
        void Group_DelayChanged(object sender, EventArgs e)
        {
            // The delay cursor's setter checks the same flag, so positioning it here does not push
            // the delay back to the model.
            SafeGuiInvoker.TryInvoke(() =>
            {
                _syncingFromModel = true;
                try
                {
                    DelayTimeCursor.Situate();
                    RefreshDisplayDelayTime();
                }
                finally { _syncingFromModel = false; }
            }, true);
        }

        public DoubleCollection GainTicks { get; private set; }

        /// <summary>
        /// Assigns fields before building the cursors so that their getter lambdas read initialised
        /// values, and subscribes to model events only after the initial values are in place.
        /// </summary>
        internal void Init(GroupModel subject, IDoubleFilterPolicy gainFilter, IDoubleFilterPolicy delayFilter, DoubleCollection gainTicks, GroupEqThumbnailCurveViewModel thumbnail)
        {
            EqThumbnail = thumbnail;
            Subject = subject;
            GainTicks = gainTicks;
            _color = subject.Color;
            _name = subject.Name;
            _groupNumber = subject.GroupNumber;
            _gainFilter = gainFilter;
            // The model's gain is filtered for display but not written back, so the view model can
            // hold a filtered value that differs from the model's.
            _gain = gainFilter.Parse(Subject.Gain);
            _delayFilter = delayFilter;

            // Any setter callbacks fired while the cursors are built and positioned must not push
            // values back to the model.
            _syncingFromModel = true;
            try
            {
                GainDialCursor = new DoubleDialCursorProvider(
                    subject.GainQuantisedValues,
                    () => _gain,
                    v => Gain = v);
                GainDialCursor.Situate();

                DelayTimeCursor = new DoubleDialCursorProvider(
                    subject.DelayQuantisedValues,
                    () => Subject.DelayTime,
                    v => { if (!_syncingFromModel) Subject.DelayTime = v; RefreshDisplayDelayTime(); });
                DelayTimeCursor.Situate();
                RefreshDisplayDelayTime();
            }
            finally { _syncingFromModel = false; }
            
            Subject.GainChanged += Group_GainChanged;
            Subject.DelayChanged += Group_DelayChanged;
            Subject.MembershipStatusChanged += Subject_MembershipStatusChanged;
            Subject.NameChanged += Subject_NameChanged;
            
            Subject.Activated += ActivationChanged;
            Subject.Deactivated += ActivationChanged;
            
            Subject.MuteChanged += Subject_MuteChanged;
            _isMuted = Subject.IsMuted;
            RaisePropertyChanged(nameof(IsMuted));

            // The field is set without notification; the membership handler below then raises the
            // count notifications and reassigns IsReady.
            _isReady = Subject.MemberCount>0;
            _currentPosition = subject.Position;
            X = subject.Position.X;
            Y = subject.Position.Y;
            subject.ColorChanged += Group_ColorChanged;
            // The handler ignores its arguments, so it is called with nulls to publish the initial
            // counts, participation level and tooltip.
            Subject_MembershipStatusChanged(null, null);
            
            RaisePropertyChanged(nameof(EqThumbnail));
        }

        void ActivationChanged(object sender, EventArgs e) => RaisePropertyChanged(nameof(IsActivated));

        void Subject_MembershipStatusChanged(object sender, EventArgs e)
        {
            // The notifications are marshalled through the GUI invoker because membership events
            // may come from another thread.
            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged(nameof(ParticipationLevel));
                RaisePropertyChanged(nameof(MemberCount));
                RaisePropertyChanged(nameof(OfflineMemberCount));
                RaisePropertyChanged(nameof(HasOfflineMembers));
                RaisePropertyChanged(nameof(DormantMemberCount));
                RaisePropertyChanged(nameof(MembersTooltip));
                IsReady = Subject.MemberCount > 0;
            }, true);
        }

        void Group_ColorChanged(object sender, GroupColorChangedEventArgs e)
        {
            // Sets the field directly, so a colour change coming from the model is not written
            // back to it.
            if (_color == e.NewColor) return;
            _color = e.NewColor;
            RaisePropertyChanged(nameof(Color)); 
        }

        public GroupModel Subject { get; private set; }
        public GroupEqThumbnailCurveViewModel EqThumbnail { get; private set; }

        /// <summary>
        /// Unsubscribes from the model and from the static session event, and disposes the
        /// thumbnail. It dereferences Subject, so it expects Init to have run. The _disposed flag
        /// turns repeated calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Subject.MembershipStatusChanged -= Subject_MembershipStatusChanged;
                    Subject.NameChanged -= Subject_NameChanged;

                    Subject.Activated -= ActivationChanged;
                    Subject.Deactivated -= ActivationChanged;
                    
                    Subject.MuteChanged -= Subject_MuteChanged;
                    
                    Subject.DelayChanged -= Group_DelayChanged;
                    Subject.GainChanged -= Group_GainChanged;

                    EqThumbnail.DisposeOf();
                    CurrentSessionConfiguration.StaticPropertyChanged -= SessionPropertyChanged;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
