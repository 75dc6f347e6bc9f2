/*
 * Adds a file's name, existence, size, attributes, timestamps and read-only flag to an exception's
 * Data dictionary under prefixed keys, each read guarded by SetEntry.
 */
using System.ComponentModel.Composition;
using System;
using System.IO;

namespace Daltetia.Diagnostics.Providers
{
    [Export(typeof(IAppendFileInfoToExceptionDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class AppendFileInfoExceptionDataProvider
        : AppendExceptionDataProviderBase
        , IAppendFileInfoToExceptionDataProvider
    {
        public void Append(FileInfo fileInfo, Exception exception, string dataKeyPrefix)
        {
            var dataPrefix = FormatPrefix(dataKeyPrefix);
            var d = exception.Data;

            SetEntry(d, dataPrefix + "Name", () => fileInfo.Name);
            SetEntry(d, dataPrefix + "Exists", () => fileInfo.Exists);
            // Length throws for a file that does not exist; SetEntry then stores the error text
            // under this key, and the later entries are still written.
            SetEntry(d, dataPrefix + "Length", () => fileInfo.Length);
            SetEntry(d, dataPrefix + "Attributes", () => fileInfo.Attributes);
            SetEntry(d, dataPrefix + "CreationTime", () => fileInfo.CreationTime);
            SetEntry(d, dataPrefix + "LastWriteTime", () => fileInfo.LastWriteTime);
            SetEntry(d, dataPrefix + "IsReadOnly", () => fileInfo.IsReadOnly);
        }
    }
}
