/*
 * Presents one GroupModel to the explorer view. Init copies the model's name, color, gain, delay,
 * mute and position into fields, builds dial cursors for gain and delay, and subscribes to the
 * model's events. The setters push user edits back to the model, and the handlers copy model
 * changes back and raise notifications. Changes to two session settings rebuild the delay text.
 * Init must run before any member that reads Subject, and Dispose removes the subscriptions.
 */
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Core.Converters;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Session;
using Daltetia.Tune.Charting;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    /// <summary>
    /// Non-shared creation gives each import its own instance, so each group gets its own view
    /// model and its own subscriptions.
    /// </summary>
    [Export(typeof(GroupViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("{Name} - Group #{GroupNumber} Loaded:{IsReady}, Imobilized:{IsImobilized}")]
    sealed class GroupViewModel : ExplorerItemViewModelBase, IDisposable
    {
        string _color;
        string _name;
        bool _isReady;
        bool _isOpen;
        int _groupNumber;
        bool _isMuted;
        private double _gain;
        private IDoubleFilterPolicy _gainFilter;
        private IDoubleFilterPolicy _delayFilter;
        private string _displayDelayTime;
        private readonly DelayTimeDisplayConverter _displayDelayTimeConverter;
        private bool _disposed = false;

        public GroupViewModel()
        {
            _displayDelayTimeConverter = new DelayTimeDisplayConverter();

            // The static event keeps this instance reachable until Dispose unsubscribes. It can
            // fire before Init has run, and RefreshDisplayDelayTime allows for that.
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;
        }

        private void SessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The delay text depends on just these two session values, which are both passed to
            // the converter; other property changes are ignored.
            if (e.PropertyName == "DelayDisplayUnits" || e.PropertyName == "AmbientTemperature")
            {
                RefreshDisplayDelayTime();
            }
        }

        private void RefreshDisplayDelayTime()
        {
            // Subject is null until Init runs, and the session event can arrive before then.
            if (Subject == null)
            {
                return;
            }
            double temp = CurrentSessionConfiguration.AmbientTemperature;
            // The model holds its delay in milliseconds, because the DisplayDelayTime setter
            // writes a converted millisecond value into it. SetProperty raises DisplayDelayTime
            // only when the text actually changes.
            SetProperty(ref _displayDelayTime, _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(Subject.DelayTime, CurrentSessionConfiguration.DelayDisplayUnits.ToString(), temp), "DisplayDelayTime");
        }

        public DoubleDialCursorProvider GainDialCursor { get; private set; }
        public DoubleDialCursorProvider DelayTimeCursor { get; private set; }
        /// <summary>
        /// These read-through properties dereference Subject, so they need Init to have run.
        /// Changes to ParticipationLevel and IsActivated are announced by the event handlers
        /// further down.
        /// </summary>
        public int MemberCount { get { return Subject.MemberCount; } }
        public int GroupNumber { get { return Subject.GroupNumber; } }
        /// <summary>
        /// A write reaches the model only when the value differs from the field. Renames made on
        /// the model side come back through Subject_NameChanged, which sets the field directly.
        /// </summary>
        public string Name { get { return _name; } set { if (SetProperty(ref _name, value)) Subject.Name = value; } }
        public bool IsReady { get { return _isReady; } private set { SetProperty(ref _isReady, value); } }
        public GroupParticipationLevel ParticipationLevel { get { return Subject.ParticipationLevel; } }
        public bool IsOpen { get { return _isOpen; } set { SetProperty(ref _isOpen, value); } }
        public string Color { get { return _color; } set { if (SetProperty(ref _color, value)) Subject.Color = value; } }
        public bool IsActivated { get { return Subject.IsActivated; } }

        public override void Move(Vector vector, double width, double height)
        {
            // A zero-length drag leaves both the position and the model untouched.
            if (vector.LengthSquared == 0)
                return;

            double width2 = TuneViewGrid.SnapCellWidth;
            double height2 = TuneViewGrid.SnapCellHeight;

            // Snaps the dragged point to the nearest grid multiple. With a cell width of 10, X at
            // 23 and a drag of 4, 27 / 10 = 2.7 rounds to 3, giving 30. Math.Round rounds halves
            // to even, so 25 snaps to 20 and 35 snaps to 40.
            double dX = Math.Round((_currentPosition.X + vector.X) / width2) * width2;
            double dY = Math.Round((_currentPosition.Y + vector.Y) / height2) * height2;

            // The next Move adds its vector to this snapped point, not to the unsnapped one.
            _currentPosition.X = dX;
            _currentPosition.Y = dY;
            Y = dY;
            X = dX;

            // The model is updated on every drag step, not only on release.
            Subject.Position = new Point(_currentPosition.X, _currentPosition.Y);
        }

        public override void Released()
        {
            // Commits the displayed X and Y to the model without snapping them.
            Subject.Position = new Point(X, Y);
        }

        public override void Released(double width, double height)
        {
            double snapX = TuneViewGrid.SnapCellWidth;
            double snapY = TuneViewGrid.SnapCellHeight;
            // Snaps to the nearest cell and then subtracts 3. With a cell height of 10 and Y at
            // 47, 4.7 rounds to 5, and 50 - 3 = 47, so the stored position is always 3 less than a
            // grid multiple.
            double dX = Math.Round(_currentPosition.X / snapX) * snapX - 3;
            double dY = Math.Round(_currentPosition.Y / snapY) * snapY - 3;
            _currentPosition.X = dX;
            _currentPosition.Y = dY;
            X = dX;
            Y = dY;

            Subject.Position = new Point(dX, dY);
        }

        public void ResetGroupName()
        {
            // Uses the group number captured in Init and goes through the Name setter, so the
            // model is renamed too when the text differs.
            Name = string.Format("Group {0}", _groupNumber);
        }

        void Subject_NameChanged(object sender, GroupNameChangedEventArgs e)
        {
            // Setting the field instead of Name avoids writing the same name back to the model.
            // The equality check skips the notification for a name that is already held.
            if (_name == e.NewName)
                return;
            _name = e.NewName;
            RaisePropertyChanged("Name");
        }

        public bool IsMuted
        {
            get { return _isMuted; }
            set
            {
                // While the model is not ready, the edit is dropped: neither the field nor the
                // model changes, and no notification is raised.
                if (!Subject.IsReady)
                    return;
                if (SetProperty(ref _isMuted, value))
                    Subject.IsMuted = value;
            }
        }

        public double Gain
        {
            get { return _gain; }
            set
            {
                if (!Subject.IsReady)
                    return;

                // The filter is applied before the comparison, so a value that filters to the
                // current gain changes nothing and is not sent to the model.
                var newValue = _gainFilter.Parse(value);
                if (SetProperty(ref _gain, newValue))
                    Subject.Gain = newValue;
            }
        }

        public string DisplayDelayTime
        {
            get { return _displayDelayTime; }
            set
            {
                // The typed text is read in the current display units and changed to milliseconds.
                // The model gets the filtered value, and the text shown back is built from it,
                // so the two agree.
                double temp = CurrentSessionConfiguration.AmbientTemperature;

                double ms = _displayDelayTimeConverter.ConvertToMilliseconds(value, CurrentSessionConfiguration.DelayDisplayUnits.ToString(), temp);

                double newValue = _delayFilter.Parse(ms);
                // Unlike Gain and IsMuted, this write does not wait for the model to be ready, and
                // it is sent even when the value is unchanged.
                Subject.DelayTime = newValue;
                SetProperty(ref _displayDelayTime, _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(newValue, CurrentSessionConfiguration.DelayDisplayUnits.ToString(), temp));
            }
        }

        protected override void UpdatePosition(Point position)
        {
            // Hands the position straight to the model with no snapping.
            Subject.Position = position;
        }

        void Subject_MuteChanged(object sender, EventArgs e)
        {
            // Copies the model state into the field instead of using the IsMuted setter. That
            // setter would be ignored while the model is not ready and would write the value back
            // to the model.
            _isMuted = Subject.IsMuted;
            RaisePropertyChanged("IsMuted");
        }

        void Group_GainChanged(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                // The gain is read from the sender, which must be a GroupModel. It is stored
                // without the filter or the readiness check that the Gain setter applies, and the
                // dial cursor is resituated before Gain is announced.
                _gain = ((GroupModel)sender).Gain;
                GainDialCursor.Situate();
                RaisePropertyChanged("Gain");
            }, true);
        }

        void Group_DelayChanged(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                // The cursor reads Subject.DelayTime directly, and the text is rebuilt from that
                // same value.
                DelayTimeCursor.Situate();
                RefreshDisplayDelayTime();
            }, true);
        }

        public DoubleCollection GainTicks { get; private set; }
        internal void Init(GroupModel subject, IDoubleFilterPolicy gainFilter, IDoubleFilterPolicy delayFilter, DoubleCollection gainTicks, GroupEqThumbnailCurveViewModel thumbnail)
        {
            // Subject must be set early, because the cursor delegates and RefreshDisplayDelayTime
            // below all read it.
            EqThumbnail = thumbnail;
            Subject = subject;
            GainTicks = gainTicks;
            _color = subject.Color;
            _name = subject.Name;
            _groupNumber = subject.GroupNumber;
            _gainFilter = gainFilter;
            // The starting gain is filtered the same way that user edits are.
            _gain = gainFilter.Parse(Subject.Gain);
            // Dial moves go through the Gain setter, so they are filtered and are dropped while
            // the model is not ready.
            GainDialCursor = new DoubleDialCursorProvider(subject.GainQuantisedValues, () => _gain, v => Gain = v);
            GainDialCursor.Situate();
            Subject.GainChanged += Group_GainChanged;
            _delayFilter = delayFilter;
            // Unlike the gain dial, the delay dial writes to the model directly without
            // _delayFilter, and then rebuilds the text.
            DelayTimeCursor = new DoubleDialCursorProvider(subject.DelayQuantisedValues, () => { return Subject.DelayTime; }, v =>
            {
                Subject.DelayTime = v;
                RefreshDisplayDelayTime();
            });
            DelayTimeCursor.Situate();
            Subject.DelayChanged += Group_DelayChanged;
            RefreshDisplayDelayTime();

            Subject.Ready += Subject_Ready;
            Subject.Busy += Subject_Busy;
            Subject.ParticipationLevelChanged += Subject_ParticipationLevelChanged;
            Subject.NameChanged += Subject_NameChanged;
            Subject.Activated += ActivationChanged;
            Subject.Deactivated += ActivationChanged;
            Subject.MuteChanged += Subject_MuteChanged;
            // These fields are set without going through their setters, so nothing is written back
            // to the model. IsReady is not announced here.
            _isMuted = Subject.IsMuted;
            RaisePropertyChanged("IsMuted");
            _isReady = Subject.IsReady;

            // Move and Released snap from _currentPosition, so it has to match X and Y from the
            // start.
            _currentPosition = subject.Position;
            X = subject.Position.X;
            Y = subject.Position.Y;
            subject.ColorChanged += Group_ColorChanged;

            // Called directly to announce ParticipationLevel. The handler ignores its arguments,
            // so passing null is accepted.
            Subject_ParticipationLevelChanged(null, null);

            RaisePropertyChanged("EqThumbnail");
        }

        private void ActivationChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("IsActivated");
        }

        void Subject_ParticipationLevelChanged(object sender, GroupParticipationLevelChangedEventArgs e)
        {
            RaisePropertyChanged("ParticipationLevel");
        }

        void Subject_Busy(object sender, EventArgs e)
        {
            // Readiness follows the model's Busy and Ready events. While it is false, edits to
            // IsMuted and Gain are ignored.
            SafeGuiInvoker.TryInvoke(() => IsReady = false, true);
        }

        void Subject_Ready(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => IsReady = true, true);
        }

        void Group_ColorChanged(object sender, GroupColorChangedEventArgs e)
        {
            // As with the name, the field is set directly so that the color is not written back to
            // the model.
            if (_color == e.NewColor)
                return;
            _color = e.NewColor;
            RaisePropertyChanged("Color");
        }

        public GroupModel Subject { get; private set; }

        public GroupEqThumbnailCurveViewModel EqThumbnail { get; private set; }

        private void Dispose(bool disposing)
        {
            // Repeat calls do nothing. This method reads Subject and EqThumbnail, so it expects
            // Init to have run.
            if (!_disposed)
            {
                if (disposing)
                {
                    
                    Subject.Ready -= Subject_Ready;
                    Subject.Busy -= Subject_Busy;
                    Subject.ParticipationLevelChanged -= Subject_ParticipationLevelChanged;
                    Subject.NameChanged -= Subject_NameChanged;
                    Subject.Activated -= ActivationChanged;
                    Subject.Deactivated -= ActivationChanged;
                    Subject.MuteChanged -= Subject_MuteChanged;
                    Subject.DelayChanged -= Group_DelayChanged;
                    Subject.GainChanged -= Group_GainChanged;
                    EqThumbnail.DisposeOf();
                    // Without this line, the static session event would keep this instance alive
                    // and would keep calling it after disposal.
                    CurrentSessionConfiguration.StaticPropertyChanged -= SessionPropertyChanged;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
