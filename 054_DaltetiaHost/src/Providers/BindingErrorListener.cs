/*
 * Captures WPF data-binding error trace messages, parses them into BindingIssue records and keeps
 * them in a BindingIssuesLog. The constructor registers the listener on
 * PresentationTraceSources.DataBindingSource and starts a background consumer. WriteLine only
 * timestamps and queues each message, so the tracing thread does no parsing. The consumer parses
 * each message, merges it into the log and invokes the optional callback until Dispose cancels it.
 * It then drains what is left and fills in the averages, count, order and indexes. The log should
 * only be read after Dispose has waited for the consumer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daltetia.Host.Providers
{
    internal sealed class BindingErrorListener : TraceListener
    {
        internal sealed class BindingErrorInfo
        {
            public string Message { get; internal set; }
            public DateTime Time { get; internal set; }
        }

        /// <summary>
        /// Matches only the English wording of a path error: group 1 is the missing property, 2 the
        /// source object, 3 the target element and 4 the target property. Messages with other
        /// wording, and other kinds of error, produce no match and are skipped.
        /// </summary>
        private const string EnglishBindingErrorPattern = @"^BindingExpression path error(?:.+)'(.+)' property not found(?:.+)object[\s']+(.+?)'(?:.+)target element is '(.+?)'(?:.+)target property is '(.+?)'(?:.+)$";

        private readonly Regex _bindingIssueParser;

        private readonly Action<BindingIssue> _callback;

        private readonly BindingIssuesLog _bindingIssuelog;

        /// <summary>
        /// Unbounded and never completed here, so TryWrite in WriteLine does not fail for lack of
        /// room and the trace call does not block.
        /// </summary>
        private readonly System.Threading.Channels.Channel<BindingErrorInfo> _queue;
        private readonly System.Threading.CancellationTokenSource _cancelSource;
        private readonly System.Threading.Tasks.Task _consumerTask;
        private bool _isDisposed;
        public BindingErrorListener() {
            _bindingIssuelog = new BindingIssuesLog();
            _queue = System.Threading.Channels.Channel.CreateUnbounded<BindingErrorInfo>();
            _bindingIssueParser = new Regex(EnglishBindingErrorPattern);
            var source = PresentationTraceSources.DataBindingSource;
            source.Listeners.Add(this);
            source.Switch.Level = SourceLevels.Error;
            _cancelSource = new System.Threading.CancellationTokenSource();
            _consumerTask = System.Threading.Tasks.Task.Run(Consume, _cancelSource.Token);
        }

        /// <summary>
        /// Group 0 is the whole matched message, which is kept as Source.
        /// </summary>
        private BindingIssue ToBindingIssue(System.Text.RegularExpressions.GroupCollection bindinGroups, BindingErrorInfo xamlError) {
            return new BindingIssue
            {
                TimeStamp = xamlError.Time,
                Source = bindinGroups[0].Value,
                Path = bindinGroups[1].Value,
                ViewModel = bindinGroups[2].Value,
                TargetProperty = bindinGroups[4].Value,
                TargetElement = bindinGroups[3].Value
            };
        }

        private async System.Threading.Tasks.Task Consume() {
            try {
                await foreach (BindingErrorInfo xamlError in _queue.Reader.ReadAllAsync(_cancelSource.Token)) {
                    var bindingIssue = _bindingIssueParser.Matches(xamlError.Message);
                    if (bindingIssue.Count == 0) {
                        continue;
                    }

                    var bindinGroups = bindingIssue[0].Groups;
                    var msg = ToBindingIssue(bindinGroups, xamlError);
                    _bindingIssuelog.Add(msg);
                    try {
                        // Exceptions from the callback are swallowed so that one failing handler
                        // cannot end the consumer loop.
                        _callback?.Invoke(msg);
                    }
                    catch (Exception) {
                    }
                }
            }
            catch (OperationCanceledException) {
            }
            // Messages still queued after cancellation are parsed and logged, but the callback is
            // not invoked for them.
            while (_queue.Reader.TryRead(out var xamlError)) {
                var bindingIssue = _bindingIssueParser.Matches(xamlError.Message);
                if (bindingIssue.Count == 0) {
                    continue;
                }

                var bindinGroups = bindingIssue[0].Groups;
                var msg = ToBindingIssue(bindinGroups, xamlError);
                _bindingIssuelog.Add(msg);
            }

            _bindingIssuelog.Items
                .Where(i => i.DurationBetweenOccurrences.Any())
                .ToList()
                .ForEach(i =>
                {
                    // The tick gaps are averaged and rounded to whole ticks; for example, gaps of
                    // 10,000,000 and 20,000,000 ticks give 15,000,000, which is written as
                    // 00:00:01.5000000.
                    i.AverageTimeSpanBetweenOccurrences = new TimeSpan(Convert.ToInt64(i.DurationBetweenOccurrences.Average())).ToString();
                });
            _bindingIssuelog.Count = _bindingIssuelog.Items.Count();
            _bindingIssuelog.Items = _bindingIssuelog.Items
                    .OrderBy(i => i.ViewModel).ThenBy(i => i.Path)
                    .ToList();

            // Indexes are 1-based and follow the ViewModel-then-Path sort order.
            int index = 1;

            _bindingIssuelog.Items.ForEach(i => i.Index = index++);
        }

        public BindingErrorListener(Action<BindingIssue> callback) : this() {
            _callback = callback;
        }

        public override void WriteLine(string message) {
            _queue.Writer.TryWrite(new BindingErrorInfo { Message = message, Time = DateTime.Now });
        }

        //this method is not used 
        //but is necessary because abstract base class
        public override void Write(string message) { }
        protected override void Dispose(bool disposing) {
            if (!_isDisposed) {
                if (disposing) {
                    _cancelSource.Cancel();
                    // Waiting ensures the consumer has finished its drain and summary before the
                    // log is serialized.
                    _consumerTask.Wait();

                    if (System.Diagnostics.Debugger.IsAttached && _bindingIssuelog.Items.Any()) {
                        // The log is written to a temporary file first and then copied over the
                        // fixed file name in the temp folder, which overwrites any earlier report.
                        var txName = System.IO.Path.GetTempFileName();

                        Daltetia.Xml.XmlFile.Serialize(_bindingIssuelog, txName);

                        var fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "System.Engineer.8.binding.issues.xml");
                        System.IO.File.Copy(txName, fileName, true);
                        System.IO.File.Delete(txName);
                    }
                    if (_bindingIssuelog.Items.Any()) {
                        var xml = Daltetia.Xml.XmlString.Serialize(_bindingIssuelog);
                    }
                }

                _isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
