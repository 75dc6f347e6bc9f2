/*
 * Keeps an export from a MEF ExportFactory alive only while it is being read. The first Value read
 * creates the export and starts a one-shot timer. Each later read pushes the timer back by
 * DisposalDelay milliseconds. If the timer fires with no read in between, Expel disposes the
 * export and the timer, so the next read creates a fresh export. The context and timer are only
 * touched inside one lock.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(ExportLifetimeContextInactivityObserver<>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ExportLifetimeContextInactivityObserver<T> : IDisposable
    {
        private readonly ExportFactory<T> _factory;
        
        internal ExportLifetimeContext<T> _context;

        private Timer _timer;

        public T Value
        {
            get
            {
                lock (_padlock)
                {
                    if (_context == null)
                    {
                        // The due time is DisposalDelay ms with no period, so the timer fires
                        // once. For example, a DisposalDelay of 5000 disposes the export 5 s after
                        // the last read.
                        _timer = new Timer(Expel, null, DisposalDelay, Timeout.Infinite);
                        _context = _factory.CreateExport();
                        return _context.Value;
                    }

                    _timer.Change(DisposalDelay, Timeout.Infinite);
                    return _context.Value;
                }
            }
        }

        /// <summary>
        /// Read each time the timer is created or reset. Its default of 0 makes the timer fire at
        /// once, so set it before the first read.
        /// </summary>
        public Int32 DisposalDelay { get; set; }

        /// <summary>
        /// Runs on a timer thread and takes the same lock as Value, so disposal never interleaves
        /// with creation or a timer reset.
        /// </summary>
        private void Expel(Object state)
        {
            lock (_padlock)
            {
                _context?.DisposeOf();
                _context = null;
                _timer?.Dispose();
                _timer = null;
            }
        }

        private readonly Object _padlock;

        [ImportingConstructor]
        public ExportLifetimeContextInactivityObserver(ExportFactory<T> factory)
        {
            _padlock = new Object();
            _factory = factory;
        }

        private Boolean _disposed = false;

        private void Dispose(Boolean disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            lock (_padlock)
            {
                if (_context != null)
                {
                    _context.DisposeOf();
                    _context = null;
                }

                if (_timer != null)
                {
                    _timer.DisposeOf();
                    _timer = null;
                }
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
