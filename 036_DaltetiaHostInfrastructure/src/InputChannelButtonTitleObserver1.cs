/*
 * Keeps an input channel's display title in step with the channel's name value. Observe must run
 * first: it takes the model's BandInfoPath value, subscribes to its changes and computes the
 * initial Title. Each change recomputes the title and raises Changed only when the text differs.
 * The export is non-shared, so each import gets its own observer, and Dispose detaches the handler
 * and drops the references.
 */
using Daltetia.Data;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Host.Infrastructure
{
    [Export("input.channel.button.title.observer.1", typeof(IInputChannelTitleObserver))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InputChannelButtonTitleObserver1 : IInputChannelTitleObserver, IDisposable
    {
        private BandInfoPath _nameSubject;
        private bool _isDisposed;
        private IInputDspModel _dsp;
        private Func<string> FallbackTitle;

        public string Title { get; private set; }
        public event EventHandler<InputChannelTitleChangedEventArgs> Changed;

        public void Observe(IInputDspModel dsp)
        {
            _dsp = dsp;
            // Single throws unless the model holds exactly one BandInfoPath value.
            _nameSubject = _dsp.Values.OfType<BandInfoPath>().Single();
            this.FallbackTitle = () => $"IN {((IInputChannel)dsp).LogicalName}";
            
            _nameSubject.PropertyChanged += NameChanged;
            Title = FormatName();
        }

        private string FormatName()
        {
            // A name made only of NUL characters counts as empty, so "\0\0" falls back to "IN "
            // plus the logical name.
            if (string.IsNullOrEmpty(_nameSubject.Value) || String.IsNullOrEmpty(_nameSubject.Value.Replace("\0", String.Empty))) return FallbackTitle().Trim();
            return _nameSubject.Value.Trim();
        }

        private void NameChanged(object sender, PropertyChangedEventArgs e)
        {
            var formatName = FormatName();
            if (this.Title != formatName)
            {
                this.Title = formatName;
                this.Changed?.Invoke(this, new InputChannelTitleChangedEventArgs { NewTitle = this.Title});
            }
        }

        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if(!_isDisposed)
            {
                if(disposing)
                {
                    // Manually release managed resources here.
                    if(_nameSubject != null) _nameSubject.PropertyChanged -= NameChanged;
                }

                _dsp = null;
                _nameSubject = null;
                FallbackTitle = null;

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
