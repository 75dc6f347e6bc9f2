using CountlySDK.CountlyCommon;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace CountlyAnalytics
{
    /// <summary>
    /// Provides a means of logging exceptions from the UI layer
    /// </summary>
    /// <remarks>As we can't use the Countly AutoCrashReporting with this SDK, it is provided here for when we catch top level exceptions</remarks>
    public static class CrashLogger
    {
        /// <summary>
        /// Logs with an empty custom-info dictionary, which the Data entries of the exception are
        /// then added to.
        /// </summary>
        public static void LogException(Exception e)
        {
            LogException(e, new Dictionary<string, string>());
        }

        /// <summary>
        /// The caller's dictionary is filled with Data entries on a background task, so the caller
        /// should not use or change it after this call.
        /// </summary>
        public static void LogException(Exception e, Dictionary<string, string> customInfo)
        {
            //flatten the exceptions and stack trace data into a string
            Task.Run(() =>
            {
                try
                {
                    // Data from the whole inner-exception chain is merged in first, so it is sent
                    // with the exception report.
                    ExtractExceptionData(e, customInfo);

                    CountlyBase.RecordException(e.Message, FlattenException(e), customInfo);
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }

        /// <summary>
        /// Builds "Type Message" followed by the stack trace for the outer exception and then each
        /// inner one, joined by newlines. Carriage returns are removed so line endings are always
        /// LF only.
        /// </summary>
        internal static string FlattenException(Exception exception)
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append((exception.GetType().FullName + " " + exception.Message).Trim());
            AppendStackTrace(stringBuilder, exception);

            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
                stringBuilder.AppendLine();
                stringBuilder.Append((exception.GetType().FullName + " " + exception.Message).Trim());
                AppendStackTrace(stringBuilder, exception);
            }

            return stringBuilder.ToString().Replace("\r", string.Empty);
        }

        /// <summary>
        /// Recurses down InnerException. An inner key overwrites an outer one with the same name,
        /// and a null value becomes "Null value".
        /// </summary>
        internal static void ExtractExceptionData(Exception exception, Dictionary<string, string> customInfo)
        {
            if (exception == null)
                return;

            foreach (var key in exception.Data.Keys)
            {
                try
                {
                    var value = exception.Data[key];
                    customInfo[key.ToString()] = value == null ? "Null value" : value.ToString();
                }
                catch (Exception)
                {
                    //don't throw when trying to catch and log exception data
                }
            }

            if (exception.InnerException != null)
            {
                ExtractExceptionData(exception.InnerException, customInfo);
            }
        }

        internal static void AppendStackTrace(StringBuilder destination, Exception exception)
        {
            // Exceptions that were never thrown have no stack trace, so no empty line is added for
            // them.
            if (!String.IsNullOrEmpty(exception.StackTrace))
            {
                destination.AppendLine();
                destination.Append(exception.StackTrace);
            }
        }
    }
}
