/*
 * Deletes temporary files listed by an earlier session. The list is a file named
 * TemporaryFilesProvider.ToPurgeFileName in the database's file storage, holding UTF-8 paths
 * joined by TemporaryFilesProvider.Delimiter. Execute first makes sure that storage file exists
 * and then reads it, deleting each listed file and sorting its path into purged or unpurged.
 * Failures to delete are collected rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using LiteDB;

namespace Daltetia.Session.Providers
{
    [Export(typeof(ITemporaryFilesBootstrapProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    // Purpose of this class is to delete previous session's
    // temporary files including the report pages and attachments.
    //
    internal sealed class TemporaryFilesBootstrapProvider : ITemporaryFilesBootstrapProvider
    {
        /// <summary>
        /// Shared connection; its Db must already be open, which happens when the session bootstrap
        /// runs.
        /// </summary>
        readonly UserCentricConn _conn;

        [ImportingConstructor]
        internal TemporaryFilesBootstrapProvider(UserCentricConn conn)
        {
            _conn = conn;
        }

        #region ITemporaryFilesBootstrapProvider Members

        /// <summary>
        /// The preconditions run first so the purge list is in storage even on a first run; the
        /// overload's results are discarded here.
        /// </summary>
        public void Execute()
        {
            ApplyPreconditions();
            Execute(out var _, out var _);
        }
        #endregion

        // Must make sure that 'purge' file is there.
        //
        internal void ApplyPreconditions()
        {
            // A missing purge entry is created empty, so later lookups find it.
            var item = _conn.Db.FileStorage.FindById(TemporaryFilesProvider.ToPurgeFileName);
            if (item == null)
            {
                // The empty using body opens and closes the write stream, storing a zero-length
                // file.
                using (_conn.Db.FileStorage.OpenWrite(TemporaryFilesProvider.ToPurgeFileName, "purge temp file data"))
                {
                }
            }
        }


        // No error.
        //
        internal void Execute(out IEnumerable<string> purged, out IEnumerable<string> unpurged)
        {
            // Both lists are assigned before any early return, so callers always get two non-null
            // sequences.
            var purges = new List<string>();
            var unpurges = new List<string>();
            purged = purges;
            unpurged = unpurges;

            var item = _conn.Db.FileStorage.FindById(TemporaryFilesProvider.ToPurgeFileName);
            // No purge entry means nothing to delete and both results stay empty.
            if (item == null) return;

            using (var stream = item.OpenRead())
            {
                if (stream.Length > 0L)
                {
                    var bytes = new byte[stream.Length];
                    // A single Read call fills the buffer; the length is cast to int for the call.
                    stream.Read(bytes, 0, (int)stream.Length);

                    // Splitting an empty segment, such as after a trailing delimiter, yields an
                    // empty string; File.Exists is false for it, so it is reported as purged.
                    var filePaths = Encoding.UTF8.GetString(bytes).Split(TemporaryFilesProvider.Delimiter);
                    foreach (var filePath in filePaths)
                    {
                        if (File.Exists(filePath))
                        {
                            try
                            {
                                File.Delete(filePath);
                                purges.Add(filePath);
                            }
                            catch (Exception)
                            {
                                // A file that exists but cannot be deleted, for example because it
                                // is locked, is listed as unpurged and the loop goes on.
                                unpurges.Add(filePath);
                            }
                            continue;
                        }

                        // A path that no longer exists counts as already purged.
                        purges.Add(filePath);
                    }
                }
            } 
        }
    }
}
