using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;

using LiteDB;

namespace Daltetia.Database.Providers
{
    [Export(typeof(ISecureLiteDatabaseConnectionAuditProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SecureLiteDatabaseConnectionAuditProvider_v5_0_14 :
        ISecureLiteDatabaseConnectionAuditProvider
    {
        private readonly ConnectionString _defaultConnString;

        public SecureLiteDatabaseConnectionAuditProvider_v5_0_14()
        {
            // One connection string serves every audit on this instance. Filename is overwritten
            // before each open.
            _defaultConnString = new ConnectionString()
            {
                Password = Properties.Resources.DefaultPassword,
                Connection = ConnectionType.Direct,
            };
        }

        private ConnectionAuditResult Audit(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            if (!fileInfo.Exists)
            {
                return ConnectionAuditResult.FileNotFound;
            }

            // A zero-byte file is reported NotSupported without calling LiteDB. Open rejects it
            // the same way, and OpenCreate deletes it and creates a new database.
            if (fileInfo.Length == 0)
            {
                return ConnectionAuditResult.NotSupported;
            }

            try
            {
                _defaultConnString.Filename = filePath;
                // The database is opened and disposed at once. A successful open shows that the
                // password and format are accepted, and disposing leaves no handle on the file.
                using (var db = new LiteDatabase(_defaultConnString))
                {
                }
                // Read-only is only checked after a successful open. Such a file reports ReadOnly,
                // so CanOpen returns false for it.
                if (fileInfo.IsReadOnly)
                {
                    return ConnectionAuditResult.ReadOnly;
                }
                return ConnectionAuditResult.Supported;
            }
            catch (LiteException ex)
            {
                var stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite);
                stream.Close();

                // Encryption is detected by matching the whole message text, ignoring case. Any
                // other wording falls through to NotSupported.
                if (string.Equals(ex.Message,
                    Properties.Resources.FileNotEncryptedExMsg, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ConnectionAuditResult.ExpectingEncryption;
                }
                return ConnectionAuditResult.NotSupported;
            }
            catch (UnauthorizedAccessException)
            {
                return ConnectionAuditResult.ReadOnly;
            }
            catch (IOException ioEx) when ((ioEx.HResult & 0xFFFF) == ERROR_SHARING_VIOLATION)
            {
                return ConnectionAuditResult.InUse;
            }
            catch
            {
                return ConnectionAuditResult.NotSupported;
            }
        }

        private const int ERROR_SHARING_VIOLATION = 32;

        /// <summary>
        /// Evaluates the accessibility of the database.
        /// </summary>
        /// <param name="filePath">
        /// The full path of the database to evaluate.
        /// </param>
        /// <param name="reason">
        /// An enum value explaining why a database connection is not supported.
        /// </param>
        /// <returns>
        /// True if supported; otherwise, false.
        /// </returns>
        public bool CanOpen(string filePath, out ConnectionAuditResult reason)
        {
            reason = Audit(filePath);
            // Only Supported counts as openable. ReadOnly, InUse, ExpectingEncryption,
            // FileNotFound and NotSupported all return false.
            return reason == ConnectionAuditResult.Supported;
        }

        /// <summary>
        /// Evaluates the accessibility of the database.
        /// </summary>
        /// <param name="filePath">
        /// The full path of the database to evaluate.
        /// </param>
        /// <returns>
        /// True if supported; otherwise, false.
        /// </returns>
        public bool CanOpen(string filePath)
        {
            return CanOpen(filePath, out ConnectionAuditResult reason);
        }

        /// <summary>
        /// Evaluates the accessibility of the database
        /// </summary>
        /// <param name="filePath">
        /// The full path of the database to evaluate.
        /// </param>
        /// <returns>
        /// An enum value containing the results of the evaluation.
        /// </returns>
        public ConnectionAuditResult Evaluate(string filePath)
        {
            return Audit(filePath);
        }

        private class FileAuditResult : IConnectionAuditResult
        {
            public string FilePath { get; internal set; }
            public ConnectionAuditResult Result { get; internal set; }
        }

        /// <summary>
        /// Parses the specified files auditing which are supported
        /// and which are not.
        /// </summary>
        /// <param name="files">
        /// A sequence of file paths to audit.
        /// </param>
        /// <returns>
        /// A list of audit results in the order of the files.
        /// </returns>
        public IReadOnlyList<IConnectionAuditResult> Parse(IEnumerable<string> files)
        {
            // Each input yields one result, in input order. Duplicates are audited again, an empty
            // sequence gives an empty list, and a null sequence throws.
            var list = new List<FileAuditResult>();

            foreach (var file in files)
            {
                list.Add(new FileAuditResult()
                {
                    FilePath = file,
                    Result = Audit(file)
                });
            }

            return list.AsReadOnly();
        }
    }
}
