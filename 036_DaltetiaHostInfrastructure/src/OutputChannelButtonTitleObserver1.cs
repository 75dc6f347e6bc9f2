/*
 * Keeps an output channel's display title in step with its name value and, when bridging is
 * enabled, with the bridge state. Observe picks one of two modes. Bridged mode listens to both the
 * AmpBridge and InfoBandName values and formats with Format1, while unbridged mode listens only to
 * the name and uses Format2. Each change recomputes the title and raises Changed only when the
 * text differs. Observe may be called again with another model, and Dispose detaches every
 * handler.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Host.Infrastructure
{
    [Export("output.channel.button.title.observer.1", typeof(IOutputChannelTitleObserver))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class OutputChannelButtonTitleObserver1 : IOutputChannelTitleObserver, IDisposable
    {
        private AmpBridge _bridgeSubject;
        private InfoBandName _nameSubject;
        private bool _isDisposed;
        private IOutputDspModel _dsp;
        private Func<string> BridgedFallbackTitle;
        public Func<string> FallbackTitle;

        public string Title { get; private set; }
        public event EventHandler<OutputChannelTitleChangedEventArgs> Changed;

        public void Observe(IOutputDspModel dsp, ComponentNameResolverProvider componentNameResolverProvider)
        {
            // On a repeat call the previous model's handlers are detached first, so the old values
            // stop driving this title.
            if (_dsp != null)
            {
                if (_bridgeSubject != null)
                {
                    _bridgeSubject.PropertyChanged -= Bridgeable_StateChanged;
                }
                _nameSubject.PropertyChanged -= Bridgeable_StateChanged;
                _nameSubject.PropertyChanged -= NonBridgeable_StateChanged;
            }
            _dsp = dsp;
            _nameSubject = dsp.Values.OfType<InfoBandName>().Single();
            // The name is resolved on every call, not once. When the resolver returns null, "OUT "
            // plus the channel number is used, so channel 3 gives "OUT 3".
            this.FallbackTitle = () => componentNameResolverProvider.ResolveName(dsp, null) ?? $"OUT {_dsp.ChannelNo}";
            // If there is a bridge, we make one title according to bridging
            if (_dsp.BridgeConfiguration.IsEnabled)
            {
                _bridgeSubject = _dsp.BridgeConfiguration.Values.OfType<AmpBridge>().FirstOrDefault();
                _bridgeSubject.PropertyChanged += Bridgeable_StateChanged;
                _nameSubject.PropertyChanged += Bridgeable_StateChanged;
                // Appends the partner channel number to the plain fallback, so "OUT 3" bridged
                // with channel 4 becomes "OUT 3+4".
                BridgedFallbackTitle = () => $"{FallbackTitle()}+{_dsp.BridgeConfiguration.PartnerChannel.ChannelNo}";
                Title = Format1();
            }
            // If not bridging, this is the title we are looking for
            else
            {
                _nameSubject.PropertyChanged += NonBridgeable_StateChanged;
                Title = Format2();
            }
        }
        string Format2()
        {
            // Whitespace-only and NUL-only names count as empty, and the name itself is returned
            // untrimmed.
            if (string.IsNullOrWhiteSpace(_nameSubject.Value) || String.IsNullOrWhiteSpace(_nameSubject.Value.Replace("\0", String.Empty)))
            {
                return FallbackTitle();
            }
            return _nameSubject.Value;
        }
        string Format1()
        {
            var nameSubjectIsEmpty = string.IsNullOrWhiteSpace(_nameSubject.Value) || String.IsNullOrWhiteSpace(_nameSubject.Value.Replace("\0", String.Empty));
            var bridgeSubjectValue = _bridgeSubject.Value;
            // An empty name gives the bridged fallback while the bridge value is true and the
            // plain fallback while it is false; a non-empty name wins whatever the bridge state.
            if (nameSubjectIsEmpty && bridgeSubjectValue)
            {
                return BridgedFallbackTitle();
            }
            else if (nameSubjectIsEmpty && !bridgeSubjectValue)
            {
                return FallbackTitle();
            }
            return _nameSubject.Value;
        }

        /// <summary>
        /// Attached to both the bridge and name values in bridged mode, so a change to either one
        /// reformats the title.
        /// </summary>
        void Bridgeable_StateChanged(object sender, PropertyChangedEventArgs e)
        {
            string formatted = Format1();
            if (Title != formatted)
            {
                Title = formatted;
                Changed?.Invoke(this, new OutputChannelTitleChangedEventArgs { NewTitle = Title });
            }
        }

        void NonBridgeable_StateChanged(object sender, PropertyChangedEventArgs e)
        {
            string formatted = Format2();
            if (Title != formatted)
            {
                Title = formatted;
                Changed?.Invoke(this, new OutputChannelTitleChangedEventArgs { NewTitle = Title });
            }
        }
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_isDisposed)
            {
                // If disposing equals true, dispose all managed resources.
                if (disposing)
                {
                    // Manually release managed resources here.
                    if (_nameSubject != null)
                    {
                        // Both handlers are removed because which one was attached depends on
                        // whether the last Observe saw bridging enabled.
                        _nameSubject.PropertyChanged -= NonBridgeable_StateChanged;
                        _nameSubject.PropertyChanged -= Bridgeable_StateChanged;
                    }

                    if (_bridgeSubject != null)
                    {
                        _bridgeSubject.PropertyChanged -= Bridgeable_StateChanged;
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Call private Dispose method to free resources.
            Dispose(true);
            // Mark object as disposed, suppressing unnecessary finalization
            GC.SuppressFinalize(this);
        }
    }
}
