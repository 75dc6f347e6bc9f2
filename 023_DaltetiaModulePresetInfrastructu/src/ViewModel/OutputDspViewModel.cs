/*
 * Binds one output channel's values to an OutputDspConfig. The setters here keep a field for
 * binding and pass changed values into Subject through SetState. The Write overrides map the base
 * class's values onto the config's own field names. OEM gain and delay go through their filter
 * policies first, and a changed OEM delay also rebuilds its display text. Name has no backing
 * field and is read straight from Subject.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Daltetia.Branding;
using Daltetia.Core.Behaviors;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// One output channel of a preset, bound to its OutputDspConfig.
    /// </summary>
    [DebuggerDisplay("{ChannelNo}")]
    public sealed class OutputDspViewModel : DspViewModelBase
    {
        /// <summary>
        /// The OEM fields hold the values returned by their filter policy's Parse, not the raw
        /// input.
        /// </summary>
        private double _oemGain;
        private double _oemDelayTime;
        private string _oemDisplayDelayTime;
        private bool _isBridged;
        private int _isBridgedHidden;
        private IComponentNameInfo _selectedComponentNameInfo;

        public OutputDspViewModel(string oemId) : base(oemId)
        {
        }

        /// <summary>
        /// The config written by every value setter; set it before the values.
        /// </summary>
        public OutputDspConfig Subject { get; set; }

        /// <summary>
        /// The debugger shows this through the DebuggerDisplay attribute; nothing here writes it to
        /// Subject.
        /// </summary>
        public int ChannelNo { get; set; }

        /// <summary>
        /// The channel name kept in the config.
        /// </summary>
        public string Name
        {
            // Null while Subject is unset, since there is no backing field.
            get => Subject?.Name;
            set
            {
                // A set with no Subject is dropped without notice, and an equal name raises
                // neither PropertyChanged nor a state change.
                if (Subject == null || Subject.Name == value) return;
                Subject.Name = value;
                RaisePropertyChanged();
                OnStateChanged();
            }
        }

        public IDoubleFilterPolicy OemGainFilter { get; set; }
        public IDoubleFilterPolicy OemDelayTimeFilter { get; set; }
        public DoubleDialCursorProvider OemGainDialCursor { get; set; }
        public DoubleDialCursorProvider OemDelayTimeDialCursor { get; set; }

        public double OemGain
        {
            get => _oemGain;
            // The filter runs before the change check, so input that parses to the stored gain
            // changes nothing.
            set => SetState(ref _oemGain, OemGainFilter.Parse(value), v => Subject.OemGain = v);
        }

        public double OemDelayTime
        {
            get => _oemDelayTime;
            set
            {
                // The display text is rebuilt only when SetState reports a change. For a stored
                // 2.5 it reads "2.5ms", formatted in the current culture, as string interpolation
                // does.
                if (SetState(ref _oemDelayTime, OemDelayTimeFilter.Parse(value), v => Subject.OemDelay = v))
                    OemDisplayDelayTime = $"{_oemDelayTime}ms";
            }
        }

        public string OemDisplayDelayTime
        {
            get => _oemDisplayDelayTime;
            // View text only; it is never written to Subject.
            set => SetProperty(ref _oemDisplayDelayTime, value);
        }

        public bool IsBridged
        {
            get => _isBridged;
            set => SetState(ref _isBridged, value, v => Subject.IsBridged = v);
        }

        public int IsBridgedHidden
        {
            get => _isBridgedHidden;
            set => SetState(ref _isBridgedHidden, value, v => Subject.IsBridgedHidden = v);
        }

        /// <summary>
        /// The component names of the preset's brand to choose from.
        /// </summary>
        public List<IComponentNameInfo> ComponentNames { get; set; }

        /// <summary>
        /// The chosen component name; its index is stored in the config. Null leaves the stored
        /// index as it is.
        /// </summary>
        public IComponentNameInfo SelectedComponentNameInfo
        {
            get => _selectedComponentNameInfo;
            set => SetState(ref _selectedComponentNameInfo, value, v =>
            {
                // Only the index is stored; the chosen object itself stays in this view model.
                if (v != null) Subject.ComponentNameIndex = v.Index;
            });
        }

        /// <summary>
        /// Each override routes a base-class value to the matching config field, even where the
        /// names differ: DelayTime goes to Delay and IsDelayTimeHidden to IsDelayHidden.
        /// </summary>
        protected override void WriteGain(double value) => Subject.Gain = value;
        protected override void WriteDelayTime(double value) => Subject.Delay = value;
        protected override void WriteIsGainHidden(int value) => Subject.IsGainHidden = value;
        protected override void WriteIsDelayTimeHidden(int value) => Subject.IsDelayHidden = value;
        protected override void WriteIsMuted(bool value) => Subject.IsMuted = value;
        protected override void WritePolarity(bool value) => Subject.Polarity = value;
        protected override void WriteIsPolarityHidden(int value) => Subject.IsPolarityHidden = value;
    }
}
