/*
 * Deletes the temporary files listed in a purge record kept in the session database's file
 * storage. Execute first makes sure that record exists, creating it empty if needed. It then reads
 * the record as UTF-8 text of paths split on TemporaryFilesProvider.Delimiter and deletes each
 * file. Paths whose delete throws are reported as unpurged. Paths already missing count as purged.
 * The parameterless Execute discards both lists.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using Daltetia.Database;

namespace Daltetia.Session.Providers
{
    [Export(typeof(ITemporaryFilesBootstrapProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed internal class TemporaryFilesBootstrapProvider:ITemporaryFilesBootstrapProvider
    {
        readonly UserCentricConn _conn;

        [ImportingConstructor]
        internal TemporaryFilesBootstrapProvider(UserCentricConn conn)
        {
            _conn = conn;
        }


        public void Execute()
        {
            this.ApplyPreconditions();

            IEnumerable<string> purged;
            IEnumerable<string> unpurged;

            this.Execute(out purged, out unpurged);

        }

        internal void ApplyPreconditions()
        { 
            var file = _conn.Db.FileStorage.FindById(TemporaryFilesProvider.ToPurgeFileName);

            if (file == null)
            {
                // Opening and closing a write stream without writing anything stores an empty
                // record, so later lookups find it.
                using (var stream = _conn.Db.FileStorage.OpenWrite(TemporaryFilesProvider.ToPurgeFileName,
                    "purge temp file data"))
                {
                }
               
            }
            
        }

        /// <summary>
        /// Both out lists are assigned before any early return, so callers always receive non-null
        /// sequences, which may be empty.
        /// </summary>
        internal void Execute(out IEnumerable<string> purged, out IEnumerable<string> unpurged)
        {
            var purgedList = new List<string>();
            var unpurgedList = new List<string>();

            purged = purgedList;
            unpurged = unpurgedList;

            var file = _conn.Db.FileStorage.FindById(TemporaryFilesProvider.ToPurgeFileName);
            if(file==null)
                return;

            
            using (var stream = file.OpenRead())
            {
                // An empty record means there is nothing to purge.
                if (stream.Length > 0)
                {
                    var dataBytes = new byte[stream.Length];
                    // ReSharper disable once UnusedVariable
                    var read = stream.Read(dataBytes, 0, (int) stream.Length);

                    //expect a string containing file paths;
                    var pathsToPurge = Encoding.UTF8.GetString(dataBytes).Split(new[]
                        {TemporaryFilesProvider.Delimiter});

                    foreach (var path in pathsToPurge)
                    {
                        // A missing file needs no delete and is counted as purged.
                        if (File.Exists(path))
                        {
                            try
                            {
                                File.Delete(path);
                                purgedList.Add(path);
                            }
                            catch (System.Exception)
                            {
                                // Any exception from the delete puts the path in the unpurged
                                // list, and the loop goes on with the next path.
                                unpurgedList.Add(path);
                            }
                        }
                        else
                        {
                            purgedList.Add(path);
                        }

                    }
                }
            }
        }
    }
}
