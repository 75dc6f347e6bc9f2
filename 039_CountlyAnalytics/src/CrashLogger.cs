using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CountlySDK;
using CountlySDK.CountlyCommon;

namespace CountlyAnalytics
{
    /// <summary>
    /// A process-wide key/value context that is merged into every crash report as segmentation.
    /// </summary>
    public static class CrashContext
    {
        /// <summary>
        /// Concurrent because GPU entries are written from pool threads while crash tasks enumerate
        /// the entries.
        /// </summary>
        static readonly ConcurrentDictionary<string, string> _entries = new ConcurrentDictionary<string, string>();

        public static void Set(string key, string value)
        {
            // Empty keys and null values are ignored. Setting an existing key overwrites it, so
            // the last writer wins.
            if (string.IsNullOrEmpty(key) || value == null)
                return;

            _entries[key] = value;
        }

        /// <summary>
        /// Copies the context entries into a crash's segmentation, without overriding a key the crash
        /// call site set itself.
        /// </summary>
        internal static void MergeInto(Dictionary<string, string> customInfo)
        {
            if (customInfo == null)
                return;

            foreach (var entry in _entries)
            {
                if (!customInfo.ContainsKey(entry.Key))
                    customInfo[entry.Key] = entry.Value;
            }
        }
    }

    public static class CrashLogger
    {
        /// <summary>
        /// This capture must happen synchronously. After the hop to a pool thread the stack would
        /// show only task frames.
        /// </summary>
        public static void LogException(Exception e)
        {
            // An exception arriving without a trace gets the reporting site captured here
            // instead. Skipping 1 drops this method.
            StackTrace reportSite = string.IsNullOrEmpty(e?.StackTrace)
                ? new StackTrace(1, fNeedFileInfo: true)
                : null;

            LogException(e, new Dictionary<string, string>(), reportSite);
        }

        /// <summary>
        /// A null customInfo is accepted here and replaced by an empty dictionary before sending.
        /// </summary>
        public static void LogException(Exception e, Dictionary<string, string> customInfo)
        {
            StackTrace reportSite = string.IsNullOrEmpty(e?.StackTrace)
                ? new StackTrace(1, fNeedFileInfo: true)
                : null;

            LogException(e, customInfo, reportSite);
        }

        /// <summary>
        /// Captures the native call stack and attaches it to the exception.
        /// No-op when the exception already carries a stack anywhere in its chains.
        /// </summary>
        public static void CaptureNativeStack(Exception e)
        {
            try
            {
                // Does nothing when a managed trace exists at any depth, because those traces are
                // already recorded.
                if (e == null || HasStackAnywhere(e))
                    return;

                var captured = NativeStackScan.Capture();
                if (captured != null)
                    NativeStackScan.Attach(e, captured);
            }
            catch
            {
                // Diagnostics helper — never propagate.
            }
        }

        /// <summary>
        /// True if the exception OR any inner/aggregated exception carries a managed stack trace.
        /// </summary>
        internal static bool HasStackAnywhere(Exception e)
        {
            // Ordinary exceptions are followed through InnerException. An AggregateException is
            // followed through every entry of InnerExceptions instead.
            if (e == null)
                return false;

            if (!string.IsNullOrEmpty(e.StackTrace))
                return true;

            var aggregate = e as AggregateException;
            if (aggregate != null)
                return aggregate.InnerExceptions.Any(HasStackAnywhere);

            return HasStackAnywhere(e.InnerException);
        }

        static void LogException(Exception e, Dictionary<string, string> customInfo, StackTrace reportSite)
        {
            // Copy before going async so callers may reuse or clear their dictionary afterwards.
            var info = customInfo == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(customInfo);

            // Detach the stack previously attached to this exception, if any.
            var nativeStack = NativeStackScan.Detach(e);

            // Everything below runs on a pool thread. A null e fails inside the try at e.Message,
            // so nothing is recorded.
            Task.Run(() =>
            {
                try
                {
                    // Order matters: exception Data goes first, then the native stack, then the
                    // global context last so it never replaces an earlier key.
                    ExtractExceptionData(e, info);
                    NativeStackScan.AddTo(info, nativeStack);

                    // Global context (GPU, driver...) rides along as segmentation; per-call keys win.
                    CrashContext.MergeInto(info);

                    CountlyBase.RecordException(e.Message, FlattenException(e, reportSite), info, false);
                }
                catch
                {
                    // Crash reporting must never crash the app; swallow any SDK failure.
                }
            });
        }

        /// <summary>
        /// Build a structured record from an exception: an exception chain with per-exception stack
        /// traces, following inner exceptions.
        /// </summary>
        internal static string FlattenException(Exception exception, StackTrace reportSite = null)
        {
            // Output shape: "Type message", then its frames, then each inner exception the same
            // way, e.g. "System.InvalidOperationException Bad state\n   at
            // A.B()\nSystem.IO.IOException Disk full".
            var sb = new StringBuilder();

            // Trim drops the trailing space when the message is empty.
            sb.Append((exception.GetType().FullName + " " + exception.Message).Trim());
            AppendStackTrace(sb, exception);

            // Only the InnerException chain is followed, so an AggregateException contributes just
            // its first inner exception here.
            exception = exception.InnerException;

            while (exception != null)
            {
                sb.AppendLine();
                sb.Append((exception.GetType().FullName + " " + exception.Message).Trim());
                AppendStackTrace(sb, exception);

                exception = exception.InnerException;
            }

            // If a reporting site was captured, record its frames as well.
            if (reportSite != null)
            {
                sb.AppendLine();
                sb.Append("Reported from (exception carried no stack trace):");

                string frames = FormatFrames(reportSite.GetFrames());
                if (!string.IsNullOrEmpty(frames))
                {
                    sb.AppendLine();
                    sb.Append(frames);
                }
            }

            // Strip CR so the record is LF-separated.
            return sb.ToString().Replace("\r", string.Empty);
        }

        /// <summary>
        /// Copies exception.Data entries (and those of nested inner exceptions) into the custom
        /// info dictionary so the exception keeps its structured context.
        /// </summary>
        internal static void ExtractExceptionData(Exception exception, Dictionary<string, string> customInfo)
        {
            if (exception == null)
                return;

            // Outer keys are written first. An inner exception's entry with the same key then
            // overwrites it, as it also overwrites a caller-supplied key.
            foreach (var key in exception.Data.Keys)
            {
                try
                {
                    var value = exception.Data[key];
                    // Null values are kept as the text "Null value" rather than dropped.
                    customInfo[key.ToString()] = value == null ? "Null value" : value.ToString();
                }
                catch (Exception)
                {
                    // Skip entries that cannot be read.
                }
            }

            if (exception.InnerException != null)
            {
                ExtractExceptionData(exception.InnerException, customInfo);
            }
        }
        internal static void AppendStackTrace(StringBuilder destination, Exception exception)
        {
            string stackTrace = FormatStackTrace(exception);

            if (!string.IsNullOrEmpty(stackTrace))
            {
                destination.AppendLine();
                destination.Append(stackTrace);
            }
        }

        /// <summary>
        /// Renders one stack frame per line as "   at Namespace.Type.Method(ParamType name)".
        /// Falls back to the raw .StackTrace when no frames can be formatted.
        /// </summary>
        internal static string FormatStackTrace(Exception exception)
        {
            try
            {
                // File info gives " in file:line" suffixes when symbol files are present.
                var trace = new StackTrace(exception, fNeedFileInfo: true);
                var frames = trace.GetFrames();

                // Whenever formatting yields nothing or throws, the runtime's own StackTrace text
                // is used, which may itself be null.
                if (frames == null || frames.Length == 0)
                    return exception.StackTrace;

                var formatted = FormatFrames(frames);
                return string.IsNullOrEmpty(formatted) ? exception.StackTrace : formatted;
            }
            catch
            {
                return exception.StackTrace;
            }
        }

        /// <summary>
        /// Null frames, or frames that are all unresolvable, yield an empty string, which callers
        /// treat as no trace.
        /// </summary>
        static string FormatFrames(StackFrame[] frames)
        {
            if (frames == null)
                return string.Empty;

            var sb = new StringBuilder();

            foreach (var frame in frames)
            {
                var method = frame.GetMethod();
                if (method == null)
                {
                    // Skip unresolvable frames.
                    continue;
                }

                // Line breaks go only between frames, so the result has no leading or trailing
                // newline.
                if (sb.Length > 0)
                    sb.AppendLine();

                sb.Append("   at ");

                if (method.DeclaringType != null)
                {
                    sb.Append(method.DeclaringType.FullName).Append('.');
                }

                sb.Append(method.Name).Append('(');
                // Parameters use short type names, e.g. "Save(String path, Int32 count)".
                sb.Append(string.Join(", ",
                    method.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)));
                sb.Append(')');

                string file = frame.GetFileName();
                if (!string.IsNullOrEmpty(file))
                {
                    sb.Append(" in ").Append(file).Append(":line ").Append(frame.GetFileLineNumber());
                }
            }

            return sb.ToString();
        }
    }
}
