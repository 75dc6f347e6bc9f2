/*
 * Stores application log entries in a LiteDB database through a single background consumer.
 * Entries arrive from log4net appender calls and from Prism event-aggregator events; each becomes
 * a LogItem written to an unbounded channel, and a task started by ConsumeQueue reads that channel
 * and stores each item. Alongside the full log it keeps a capped table of recent errors. Every
 * database open runs under one shared lock, so the consumer, the startup writes and the file
 * exports never use the file at the same time. Dispose completes the channel and waits for the
 * consumer to finish.
 */
using CountlyAnalytics;
using LiteDB;
using log4net;
using log4net.Appender;
using log4net.Core;
using Prism.Events;
using Daltetia.Diagnostics.Providers.Properties;
using Daltetia.Session;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Daltetia.Diagnostics.Providers
{
    #region LiteDbLoggingProvider

    /// <summary>
    /// Exported under both interfaces with a shared creation policy, so importers of either
    /// interface get the same instance, and with it the same queue, within one container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILoggingProvider))]
    [Export(typeof(IAlmevioLoggingProvider))]
    sealed class LiteDbLoggingProvider : AppenderSkeleton, IAlmevioLoggingProvider, IDisposable
    {
        /// <summary>
        /// Stays null until ConsumeQueue runs and is set back to null by Dispose; the null checks
        /// in Start, ConsumeQueue and Append depend on this.
        /// </summary>
        private Channel<LogItem> _queue;
        private Task _consumerTask;
        /// <summary>
        /// Guards every database open, so writes from the consumer task, the startup entries in
        /// ConsumeQueue and the copies made by the exports never overlap.
        /// </summary>
        private readonly object _padlock;
        private readonly ExceptionFloodShieldProvider _shield;
        private readonly IEventAggregator _eva;
        private readonly LogDbFactory _dbFactory;
        /// <summary>
        /// Message of the last exception that was queued; the flood shield is consulted only when
        /// the next exception repeats it.
        /// </summary>
        private string _lastExceptionMessage;
        private bool _isDisposed;

        /// <summary>
        /// A length in characters, not bytes; longer details are truncated in the record, and the
        /// full text goes to file storage.
        /// </summary>
        private const int detailsMaxSize = 1024;
        /// <summary>
        /// Cap on the RecentLogItem rows kept both in the database and in the consumer's in-memory
        /// list.
        /// </summary>
        private const int MaxRecentLogItems = 30;

        /// <summary>
        /// Debug and All fold into Information; any level missing from this map also becomes
        /// Information in Append.
        /// </summary>
        private readonly Dictionary<Level, LogItemSeverity> _logItemSeverityMap = new Dictionary<Level, LogItemSeverity>
        {
            { Level.All, LogItemSeverity.Information},
            { Level.Debug, LogItemSeverity.Information},
            { Level.Info, LogItemSeverity.Information},
            { Level.Warn, LogItemSeverity.Warning },
            { Level.Error, LogItemSeverity.Error },
            { Level.Fatal, LogItemSeverity.Fatal },
        };

        [ImportingConstructor]
        public LiteDbLoggingProvider(ExceptionFloodShieldProvider shield, IEventAggregator eventAggregator, LogDbFactory dbFactory)
        {
            _padlock = new object();
            _shield = shield;
            _eva = eventAggregator;
            _dbFactory = dbFactory;
        }

        public void Start()
        {
            // A second call does nothing, so event subscriptions and the "Started" entry are not
            // duplicated.
            if (_queue != null)
                return;
            ConsumeQueue();
        }

        public string LogPath
        {
            get
            {
                // The database path is exposed only when a debugger is attached or the session
                // runs in debug mode; otherwise reading it throws.
                if (!Debugger.IsAttached && !CurrentSessionConfiguration.IsDebugMode)
                    throw new ArgumentOutOfRangeException();
                return _dbFactory.DbFilePath;
            }
        }

        public bool ExportToFile(out string filePath)
        {
            // GetTempFileName creates an empty file, and the overwrite flag on File.Copy below
            // lets the copy replace it.
            filePath = Path.GetTempFileName();
            // Holding the lock keeps the consumer from writing while the file is checkpointed and
            // copied, so the copy is consistent.
            lock (_padlock)
            {
                try
                {
                    // Records still in the database's write-ahead log are moved into the file first.
                    using (var db = _dbFactory.Open())
                        db.Checkpoint();
                    File.Copy(_dbFactory.DbFilePath, filePath, true);
                    return true;
                }
                catch (Exception ex)
                {
                    // The failure is queued as a Fatal entry, so it is stored in the same database
                    // the export was reading.
                    _queue.Writer.TryWrite(new LogItem() { Severity = LogItemSeverity.Fatal, Details = ex.ToString(), Title = Resources.ExportLogFile, Timestamp = DateTime.Now });
                    return false;

                }
            }
        }

        public bool ExportToFile(string filePath)
        {
            // Copying the database onto itself is refused; the comparison trims the target and
            // ignores case, so "  C:\Logs\X.db " matches "c:\logs\x.db".
            if (_dbFactory.DbFilePath.Equals(filePath.Trim(), StringComparison.InvariantCultureIgnoreCase))
            {
                throw new InvalidOperationException(InvariantResource.FileNameNotAllowedExMsg);
            }
            lock (_padlock)
            {
                try
                {
                    // Records still in the database's write-ahead log are moved into the file first.
                    using (var db = _dbFactory.Open())
                        db.Checkpoint();
                    File.Copy(_dbFactory.DbFilePath, filePath, true);
                    return true;
                }
                catch (Exception ex)
                {
                    _queue.Writer.TryWrite(new LogItem() { Severity = LogItemSeverity.Fatal, Details = ex.ToString(), Title = Resources.ExportLogFile, Timestamp = DateTime.Now });
                    return false;
                }
            }
        }

        internal void Add(ILiteDatabase db, LogItem item, List<RecentLogItem> recentItems)
        {
            ILiteCollection<LogItem> col = db.GetCollection<LogItem>();
            // Example: 3000-character details keep their first 1024 characters in the record,
            // wrapped in the shortened format, and all 3000 characters are kept as a stored file.
            if (item.Details != null && item.Details.Length > detailsMaxSize)
            {
                // The bytes are taken before Details is overwritten, so the stored file holds the
                // full text.
                var bytes = Encoding.UTF8.GetBytes(item.Details);
                item.Details = string.Format(InvariantResource.ShortenedMsgFormat, item.Details.Substring(0, detailsMaxSize));
                item.IsBigMessage = true;
                // The insert must come first, because the file id and file name below are built
                // from item.Id, which is read after Insert.
                col.Insert(item);
                var fileId = string.Format("{0}", item.Id);
                using (Stream fileStream = new MemoryStream(bytes))
                {
                    db.FileStorage.Upload(fileId, string.Format(InvariantResource.FileStorageFileNameFormat, item.Id), fileStream);
                }
            }
            else
            {
                col.Insert(item);
            }
            // Only Error and Fatal entries are mirrored into the recent table; Information and
            // Warning stop here.
            switch (item.Severity)
            {
                case LogItemSeverity.Error:
                case LogItemSeverity.Fatal:
                    var recentCollection = db.GetCollection<RecentLogItem>();
                    var recentItem = new RecentLogItem
                    {
                        Details = item.Details,
                        LogItemId = item.Id,
                        IsBigMessage = item.IsBigMessage,
                        Severity = item.Severity,
                        Timestamp = item.Timestamp,
                        Title = item.Title
                    };
                    recentCollection.Insert(recentItem);

                    recentItems.Add(recentItem);
                    // The list is ordered oldest first, so adding a 31st item removes index 0 from
                    // both the list and the collection, keeping 30.
                    if (recentItems.Count > MaxRecentLogItems)
                    {
                        RecentLogItem oldest = recentItems[0];
                        recentItems.RemoveAt(0);
                        recentCollection.Delete(oldest.Id);
                    }
                    break;
            }
        }

        [DebuggerStepThrough]
        internal void ConsumeQueue()
        {
            if (_queue != null)
                return;

            // The channel is unbounded, so TryWrite in the handlers only fails after Dispose has
            // completed the writer.
            _queue = Channel.CreateUnbounded<LogItem>();
            #region QueueConsumer
            _consumerTask = Task.Run(async () =>
            {
                List<RecentLogItem> recentItems;
                #region scope
                lock (_padlock)
                {
                    using (var db = _dbFactory.Open())
                    {
                        var col = db.GetCollection<RecentLogItem>();
                        // Sorted by timestamp so index 0 is the oldest, which matches the order in
                        // which Add trims the list.
                        recentItems = col.FindAll().OrderBy(i => i.Timestamp).ToList();
                        // delete too many recent items
                        while (recentItems.Count > MaxRecentLogItems)
                        {
                            // A failed delete breaks into the debugger only in debug sessions;
                            // either way the item is removed from the list.
                            if (!col.Delete(recentItems[0].Id))
                                if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                                    Debugger.Break();
                            recentItems.RemoveAt(0);
                        }
                    }
                }
                #endregion
                // This loop only ends once the writer is completed in Dispose, so every entry
                // queued before then is processed.
                await foreach (var item in _queue.Reader.ReadAllAsync())
                {
                    try
                    {
                        // The database is opened and closed once per item, under the lock, so the
                        // exports can take the lock between items.
                        lock (_padlock)
                        {
                            using (var db = _dbFactory.Open())
                            {
                                Add(db, item, recentItems);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one item is only written to debug output, so the loop goes
                        // on with the next item.
                        Debug.WriteLine(ex);
                    }
                }
                if (_queue.Reader.Count > 0)
                {
                    await foreach (var item in _queue.Reader.ReadAllAsync())
                    {
                        lock (_padlock)
                        {
                            using (var db = _dbFactory.Open())
                            {
                                Add(db, item, recentItems);
                            }
                        }
                    }
                }
            });
            #endregion

            // Subscriptions are made after the channel exists, so the handlers never see a null
            // queue.
            _eva.GetEvent<InsertInfoEvent>().Subscribe(LogInfo);
            _eva.GetEvent<InsertErrorEvent>().Subscribe(LogError);
            _eva.GetEvent<InsertWarningEvent>().Subscribe(LogWarning);
            _eva.GetEvent<InsertExceptionEvent>().Subscribe(Log);
            _eva.GetEvent<InsertUserFriendlyExceptionEvent>().Subscribe(Log);
            // Machine and user info and the "Started" entry are written directly here, not through
            // the queue.
            lock (_padlock)
            {
                using (var db = _dbFactory.Open())
                {
                    var mi = new UpdateMachineInfoProvider();
                    mi.Execute(db);
                    var ui = new UpdateUserInfoProvider();
                    ui.Execute(db);

                    LogItem li = new LogItem
                    {
                        Timestamp = DateTime.Now,
                        Details = string.Format(Resources.Version, Type.GetType("Daltetia.Host.BuildInfo, Daltetia.Host")?.GetProperty("BuildNo")?.GetValue(null)),
                        Title = Resources.Started,
                        Severity = LogItemSeverity.Information
                    };
                    db.GetCollection<LogItem>().Insert(li);
                }
            }
        }

        private void LogInfo(LogInformation m)
        {
            _queue.Writer.TryWrite(new LogItem
                {
                    Severity = LogItemSeverity.Information,
                    Details = m.Details,
                    Title = m.Title,
                    Timestamp = m.Timestamp
                });
        }

        private void LogWarning(LogInformation m)
        {
            _queue.Writer.TryWrite(new LogItem
                {
                    Severity = LogItemSeverity.Warning,
                    Details = m.Details,
                    Title = m.Title,
                    Timestamp = m.Timestamp
                });
        }

        private void LogError(LogInformation m)
        {
            _queue.Writer.TryWrite(new LogItem
                {
                    Severity = LogItemSeverity.Error,
                    Details = m.Details,
                    Title = m.Title,
                    Timestamp = m.Timestamp
                });
        }

        private void Log(LogExceptionInfo m)
        {
            bool addToDb = true;
            string msg = string.Empty;
            if (_shield == null)
            {
                msg = m.Exception.ToString();
            }
            else
            {
                // A new message always passes; only a repeat of the previous exception message is
                // checked against the shield, and a rejected repeat is dropped before reaching the
                // database or the crash logger.
                if (_lastExceptionMessage == m.Exception.Message)
                {
                    msg = m.Exception.ToString();
                    addToDb = _shield.TryAdd(msg);
                }
                if (!addToDb)
                    return;
                msg = m.Exception.ToString();
            }
            _lastExceptionMessage = m.Exception.Message;
            _queue.Writer.TryWrite(new LogItem
                {
                    Severity = LogItemSeverity.Fatal,
                    Details = msg,
                    Title = m.Title,
                    Timestamp = m.Timestamp,
                });
            // The exception also goes to the crash logger, with the title attached as a property.
            Dictionary<string, string> dict = new Dictionary<string, string> {{"Title", m.Title}};
            CrashLogger.LogException(m.Exception, dict);
        }

        private void Log(LogUserFriendlyExceptionInfo m)
        {
            string msg = m.Exception.ToString();
             // Unlike the other overload, every message is checked against the shield, not only
             // repeats.
             if (_shield != null && !_shield.TryAdd(msg))
                return;
            _queue.Writer.TryWrite(new LogItem
            {
                Severity = LogItemSeverity.Fatal,
                Details = msg,
                Title = m.Title,
                Timestamp = m.Timestamp,
            });
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // Appender calls made before Start or after Dispose are dropped.
            if (_isDisposed || _queue == null)
                return;
            LogItemSeverity sev = _logItemSeverityMap.TryGetValue(loggingEvent.Level, out LogItemSeverity severity) ? severity : LogItemSeverity.Information;
            _queue.Writer.TryWrite(new LogItem
            {
                Severity = sev,
                Details = loggingEvent.RenderedMessage,
                Title = loggingEvent.LoggerName,
                Timestamp = loggingEvent.TimeStamp,
            });
        }

        #region IDisposable 

        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // release managed resources
                    if (_consumerTask != null && _queue != null)
                    {
                        _eva.GetEvent<InsertInfoEvent>().Unsubscribe(LogInfo);
                        _eva.GetEvent<InsertErrorEvent>().Unsubscribe(LogError);
                        _eva.GetEvent<InsertWarningEvent>().Unsubscribe(LogWarning);
                        _eva.GetEvent<InsertExceptionEvent>().Unsubscribe(Log);
                        _eva.GetEvent<InsertUserFriendlyExceptionEvent>().Unsubscribe(Log);
                        // Completing the writer lets ReadAllAsync finish once the remaining items
                        // are read, and Wait blocks until they are stored.
                        _queue.Writer.TryComplete();
                        _consumerTask.Wait();
                    }
                    _consumerTask?.Dispose();
                    _consumerTask = null;
                    // Clearing the queue makes a later Start or ConsumeQueue call create a new
                    // channel.
                    _queue = null;
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            // do not change!
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
    #endregion
}
