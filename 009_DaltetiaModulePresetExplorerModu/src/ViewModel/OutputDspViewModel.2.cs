/*
 * Wraps one output DSP model for display. Name mirrors the model's InfoBandName value and Title
 * follows an OutputChannelTitleObserver, both raising change notifications. IsDropFocused is a
 * plain bindable flag. Equality matches the wrapped model as well as the view model itself, which
 * lets DriveModuleViewModel find the entry for a removed route.
 */
#region

using System;
using System.Linq;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

#endregion

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    [System.Diagnostics.DebuggerDisplay("{ChannelNo} {Name}")]
    internal sealed class OutputDspViewModel : BindableBase
    {
        private readonly IOutputDspModel _subject;
        private readonly InfoBandName _dspName;
        private readonly OutputChannelTitleObserver _titleFormatter;
        private bool _isDropFocused;
        private readonly AmpBridge _bridger;
        private Func<string> _bridgedTitle;
        private Func<string> _defaultTitle;
        private string _title;
        private readonly ComponentPresetNumber _presetNumber;

        public string Title { get; private set; }

        public OutputDspViewModel(IOutputDspModel subject)
        {
            _subject = subject;
            // Single throws unless the model's values hold exactly one InfoBandName.
            _dspName = subject.Values.OfType<InfoBandName>().Single();
            _titleFormatter = new OutputChannelTitleObserver(subject);
            // Title starts from the observer's current value and is replaced and announced on each
            // Changed event.
            _titleFormatter.Changed += (s, e) =>
            {
                Title = e.NewTitle;
                RaisePropertyChanged(nameof(Title));
            };
            Title = _titleFormatter.Title;
            _dspName.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(_dspName.Value)) return;
                RaisePropertyChanged(nameof(Name));
            };
        }

        public int ChannelNo => _subject.ChannelNo;
        public IOutputDspModel Subject => _subject;

        public string Name => _dspName.Value;

        public bool IsDropFocused
        {
            get => _isDropFocused;
            set => SetProperty(ref _isDropFocused, value);
        }

        public override bool Equals(object obj) => (ReferenceEquals(obj, _subject)) || ReferenceEquals(obj, this);

        public override int GetHashCode() => base.GetHashCode();
    }
}
