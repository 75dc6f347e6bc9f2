using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Daltetia.PodConst
{
    [SuppressMessage("ReSharper", "LoopCanBePartlyConvertedToQuery")]
    public static class LoggingProvider
    {
        // Static members.
        private static List<LogItem> _trace = new List<LogItem>();
        /// <summary>
        /// Guards every read and swap of _trace, which is replaced in GetTrace.
        /// </summary>
        private static readonly object _padlock = new object();
        /// <summary>
        /// Trimming starts once the count passes this; entries marked DontScavenge can keep it
        /// above.
        /// </summary>
        private const int MaxSize = 100;

        /// <summary>
        /// Creates the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        /// <param name="messageBody"></param>
        /// <returns></returns>
        private static LogItem Create(string source,
            string message, 
            string messageBody)
        {
            return new LogItem
            {
                Messsage = message,
                MessageBody = messageBody,
                Source = source,
                TimeStamp = DateTime.Now
            };
        }
        /// <summary>
        /// Creates the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        private static LogItem Create(string source,
            string message)
        {
            return new LogItem
            {
                Messsage = message,
                MessageBody = string.Empty,
                Source = source,
                TimeStamp = DateTime.Now
            };
        }

        /// <summary>
        /// Logs the message produced by the specified function.
        /// Calls to this method are only compiled into DEBUG builds.
        /// </summary>
        /// <param name="getMessage">The get message.</param>
        [Conditional("DEBUG")]
        public static void Log(Func<string> getMessage)
        {
            // Records the assembly that called Log as the source.
            var name = Assembly.GetCallingAssembly().GetName();
            Add(Create(name.Name, getMessage.Invoke()));
        }
        /// <summary>
        /// Logs the specified ex.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public static void Log(Exception ex)
        {
            var name = Assembly.GetCallingAssembly().GetName();
            // Stack trace is kept as the body so it survives in the log.
            var item = Create(name.Name, ex.Message, ex.StackTrace);
            // Exception entries are kept even when the log is full.
            item.DontScavenge = true;
            Add(item);
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        private static void Add(LogItem item)
        {
            lock (_padlock)
            {
                _trace.Add(item);
                // The new item is added first, then oldest entries are trimmed down to MaxSize.
                var excess = _trace.Count - MaxSize;
                if (excess <= 0)
                {
                    return;
                }
                var j = 0;
                for (var i = 0; i < excess; i++)
                {
                    // Protected entries are skipped, so the oldest plain entries behind them
                    // are removed instead.
                    while (j < _trace.Count && _trace[j].DontScavenge)
                    {
                        j++;
                    }
                    if (j >= _trace.Count)
                    {
                        break;
                    }
                    _trace.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Logs the specified trace.
        /// </summary>
        /// <param name="trace">The trace.</param>
        public static void Log(string trace)
        {
            var name = Assembly.GetCallingAssembly().GetName();
            Add(Create(name.Name, trace));
        }
        /// <summary>
        /// Gets the trace.
        /// </summary>
        /// <returns></returns>
        public static List<LogItem> GetTrace()
        {
            List<LogItem> list;
            lock (_padlock)
            {
                // Hands out the current list and starts a fresh one, so each entry is returned
                // once and the caller owns the list without locking.
                list = _trace;
                _trace = new List<LogItem>();
            }
            return list;
        }
    }
}
