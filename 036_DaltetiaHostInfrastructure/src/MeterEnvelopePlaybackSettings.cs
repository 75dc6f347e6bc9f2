using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Host-owned playback policy for all synthetic device meter envelopes.
    /// A MEF singleton, so every importer shares the same instance.
    /// </summary>
    [Export(typeof(MeterEnvelopePlaybackSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MeterEnvelopePlaybackSettings : INotifyPropertyChanged
    {
        double _gainDb;
        string _selectedTrackName;
        bool _fullRandomMetering;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsRunning
        {
            get => _isRunning;
            set => SetField(ref _isRunning, value);
        }

        public double GainDb
        {
            get => _gainDb;
            set => SetField(ref _gainDb, value);
        }

        public bool RandomiseTrackPerDevice
        {
            get => _randomiseTrackPerDevice;
            set => SetField(ref _randomiseTrackPerDevice, value);
        }

        /// <summary>
        /// When true, synthetic meters ignore the envelope and move randomly.
        /// </summary>
        public bool FullRandomMetering
        {
            get => _fullRandomMetering;
            set => SetField(ref _fullRandomMetering, value);
        }

        /// <summary>
        /// Name of the sample track to use when <see cref="RandomiseTrackPerDevice"/> is false.
        /// Defaults to the first registered track when none is chosen.
        /// </summary>
        public string SelectedTrackName
        {
            get => _selectedTrackName;
            set => SetField(ref _selectedTrackName, value);
        }

        public IReadOnlyList<string> AvailableTracks
        {
            get => _availableTracks;
            private set => SetField(ref _availableTracks, value);
        }

        /// <summary>
        /// Registers the display names of every available track and selects the first one when
        /// no track has been selected yet.
        /// </summary>
        public void RegisterAvailableTracks(IReadOnlyList<string> names)
        {
            // A null list is stored as an empty array, so AvailableTracks is never null.
            AvailableTracks = names ?? Array.Empty<string>();

            // Fills only an empty selection; an existing name is kept even when the new list lacks
            // it.
            if (string.IsNullOrEmpty(_selectedTrackName) && _availableTracks.Count > 0)
                SelectedTrackName = _availableTracks[0];
        }

        bool SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // Equal values return early, so a no-op assignment raises no PropertyChanged.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            RaisePropertyChangedOnUiThread(name);
            return true;
        }

        void RaisePropertyChangedOnUiThread(string name)
        {
            // The handler is read once, so a marshalled raise goes to the subscribers present at
            // the change.
            var handler = PropertyChanged;
            if (handler == null) return;

            var args = new PropertyChangedEventArgs(name);

            // Raise directly when there is no application dispatcher yet or we are already on
            // its thread; otherwise marshal the raise to the dispatcher.
            var dispatcher = Application.Current?.Dispatcher;
            // Off the dispatcher thread the raise is only queued, so subscribers may see it after
            // the setter has returned.
            if (dispatcher == null || dispatcher.CheckAccess())
                handler(this, args);
            else
                dispatcher.BeginInvoke((Action)(() => handler(this, args)));
        }

        /// <summary>
        /// Running and per-device randomisation default to on; gain starts at 0 and full random
        /// metering at off.
        /// </summary>
        bool _randomiseTrackPerDevice = true;
        bool _isRunning = true;
        IReadOnlyList<string> _availableTracks = Array.Empty<string>();
    }
}
