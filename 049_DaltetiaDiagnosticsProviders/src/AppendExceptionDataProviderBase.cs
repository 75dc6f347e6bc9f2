/*
 * Shared helpers for the exception-data providers: building a dotted key prefix and writing one
 * Data entry without letting a throwing value getter abort the caller.
 */
using System;
using System.Collections;

namespace Daltetia.Diagnostics.Providers
{
    internal abstract class AppendExceptionDataProviderBase
    {
        public void SetEntry(IDictionary dictionary, string key, Func<object> value)
        {
            try
            {
                // The delegate runs inside the try, so a throwing getter is caught and its message
                // is stored as "error! " + message under the same key.
                dictionary[key] = value();
            }
            catch (Exception ex)
            {
                dictionary[key] = "error! " + ex.Message;
            }
        }

        protected string FormatPrefix(string dataKeyPrefix)
        {
            string dataPrefix = string.Empty;

            if (string.IsNullOrEmpty(dataKeyPrefix) == false)
            {
                if (string.IsNullOrWhiteSpace(dataKeyPrefix) == false)
                {
                    // A whitespace-only prefix such as " " skips this and yields an empty prefix.
                    dataPrefix = dataKeyPrefix + ".";
                }
            }

            return dataPrefix;
        }
    }
}
