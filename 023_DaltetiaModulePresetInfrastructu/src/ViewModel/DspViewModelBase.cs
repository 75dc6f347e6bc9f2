using System;
using System.Collections.Generic;
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Host.Infrastructure;
using ChartTypes = Daltetia.Tune.Charting.ChartTypes;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Common part of the preset input and output channels: the values every channel has, its
    /// charts and its selection. Each value setter snaps the value through its filter, writes it
    /// to the channel's config and raises StateChanged; selection raises SessionStateChanged.
    /// </summary>
    public abstract class DspViewModelBase : BindableBase, INotifyPersistableStateChanged, INotifyPersistableSessionStateChanged
    {
        private bool _isSelected;
        private Chart _selectedChart;
        private double _gain;
        private double _delayTime;
        private string _displayDelayTime;
        private int _isGainHidden;
        private int _isDelayTimeHidden;
        private bool _isMuted;
        private bool _polarity;
        private int _isPolarityHidden;

        protected DspViewModelBase(string oemId)
        {
            DeviceBrandId = oemId;
            Charts = new Dictionary<ChartTypes, Chart>();
        }

        public event EventHandler StateChanged;
        public event EventHandler SessionStateChanged;

        /// <summary>
        /// OEM id of the preset the channel belongs to.
        /// </summary>
        public string DeviceBrandId { get; }

        public bool IsReadOnly { get; set; }

        public Dictionary<ChartTypes, Chart> Charts { get; set; }

        public Chart SelectedChart
        {
            get => _selectedChart;
            set => SetProperty(ref _selectedChart, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (SetProperty(ref _isSelected, value))
                    SessionStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IDoubleFilterPolicy GainFilter { get; set; }
        public IDoubleFilterPolicy DelayTimeFilter { get; set; }
        public DoubleDialCursorProvider GainDialCursor { get; set; }
        public DoubleDialCursorProvider DelayTimeDialCursor { get; set; }

        public double Gain
        {
            get => _gain;
            set => SetState(ref _gain, GainFilter.Parse(value), WriteGain);
        }

        public double DelayTime
        {
            get => _delayTime;
            set
            {
                if (SetState(ref _delayTime, DelayTimeFilter.Parse(value), WriteDelayTime))
                    DisplayDelayTime = $"{_delayTime}ms";
            }
        }

        /// <summary>
        /// Text shown for the delay; the delay dial updates it while turning, before DelayTime is set.
        /// </summary>
        public string DisplayDelayTime
        {
            get => _displayDelayTime;
            set => SetProperty(ref _displayDelayTime, value);
        }

        public int IsGainHidden
        {
            get => _isGainHidden;
            set => SetState(ref _isGainHidden, value, WriteIsGainHidden);
        }

        public int IsDelayTimeHidden
        {
            get => _isDelayTimeHidden;
            set => SetState(ref _isDelayTimeHidden, value, WriteIsDelayTimeHidden);
        }

        public bool IsMuted
        {
            get => _isMuted;
            set => SetState(ref _isMuted, value, WriteIsMuted);
        }

        public bool Polarity
        {
            get => _polarity;
            set => SetState(ref _polarity, value, WritePolarity);
        }

        public int IsPolarityHidden
        {
            get => _isPolarityHidden;
            set => SetState(ref _isPolarityHidden, value, WriteIsPolarityHidden);
        }

        protected abstract void WriteGain(double value);
        protected abstract void WriteDelayTime(double value);
        protected abstract void WriteIsGainHidden(int value);
        protected abstract void WriteIsDelayTimeHidden(int value);
        protected abstract void WriteIsMuted(bool value);
        protected abstract void WritePolarity(bool value);
        protected abstract void WriteIsPolarityHidden(int value);

        /// <summary>
        /// Stores the value; only a real change is written to the config and raises StateChanged.
        /// </summary>
        protected bool SetState<T>(ref T field, T value, Action<T> write, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref field, value, propertyName)) return false;
            write(value);
            OnStateChanged();
            return true;
        }

        protected void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);
    }
}
