/*
 * Wraps one output DSP model for display, exposing its channel number, a cached title and a name
 * resolved on every read. The title is refreshed from an OutputChannelTitleObserver. Name changes
 * are raised both when the resolved component number changes and through the callback handed to
 * the resolver. Dispose detaches all three sources; the drive module view model relies on this
 * when it removes or rebuilds outputs.
 */
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using System;
using System.Diagnostics;
using System.ComponentModel;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    [DebuggerDisplay("{ChannelNo} {Name}")]
    internal sealed class OutputDspViewModel : BindableBase, IDisposable
    {
        private readonly IOutputDspModel _subject;
        private readonly ComponentNameResolverProvider _componentNameResolverProvider;
        private readonly OutputChannelTitleObserver _titleFormatter;

        public OutputDspViewModel(IOutputDspModel subject, ComponentNameResolverProvider componentNameResolverProvider)
        {
            _subject = subject;
            _componentNameResolverProvider = componentNameResolverProvider;
            // Any property change on the resolved component number raises Name again.
            _presetNumber = componentNameResolverProvider.ResolveComponentNumber(subject);
            _presetNumber.PropertyChanged += ComponentNumberChanged;
            _titleFormatter = new OutputChannelTitleObserver(subject);
            _titleFormatter.Changed += TitleFormatter_Changed;
            Title = _titleFormatter.Title;
        }

        private void TitleFormatter_Changed(object sender, OutputChannelTitleChangedEventArgs e)
        {
            // Title has a private setter that does not notify, so the change is raised here.
            Title = e.NewTitle;
            RaisePropertyChanged(nameof(Title));
        }

        private void ComponentNumberChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Name));
        }

        public string Title { get; private set; }
        public int ChannelNo => _subject.ChannelNo;
        public IOutputDspModel Subject { get => _subject; }

        /// <summary>
        /// Resolved and trimmed on every read; passing NameChangeSubscriber registers a callback
        /// that Dispose later removes through RemoveSubscription.
        /// </summary>
        public string Name { get => _componentNameResolverProvider.ResolveName(_subject, NameChangeSubscriber).Trim(); }

        private void NameChangeSubscriber(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Name));
        }

        private bool _isDropFocused;
        private bool _isDisposed;
        private readonly InfoComponentNumber _presetNumber;

        public bool IsDropFocused
        {
            get
            {
                return _isDropFocused;
            }
            set
            {
                SetProperty(ref _isDropFocused, value);
            }
        }


        /// <summary>
        /// Matches either this view model or its output model, which lets DriveModuleViewModel find
        /// the view model for a removed output.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj == _subject || obj == this;
        }
        public override int GetHashCode() => base.GetHashCode();
        #region IDisposable
        /// <summary>
        /// Runs once and only detaches handlers; the wrapped model and resolver are left untouched.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _titleFormatter.Changed -= TitleFormatter_Changed;
                    _presetNumber.PropertyChanged -= ComponentNumberChanged;
                    _componentNameResolverProvider.RemoveSubscription(_subject, NameChangeSubscriber);
                }
                _isDisposed = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
