using System.Collections.Generic;
using LiteDB;
using System;
using System.IO;
using System.ComponentModel.Composition;
using Daltetia.Database.Providers.Properties;
using System.Collections.ObjectModel;

namespace Daltetia.Database.Providers
{
    [Export(typeof(ISecureLiteDatabaseConnectionAuditProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SecureLiteDatabaseConnectionAuditProvider_v5_0_14 : ISecureLiteDatabaseConnectionAuditProvider
    {
        /// <summary>
        /// One ConnectionString is shared by all audits and its Filename is changed on each call,
        /// so one instance should not audit files concurrently.
        /// </summary>
        public SecureLiteDatabaseConnectionAuditProvider_v5_0_14()
        {
            _defaultConnString = new ConnectionString
            {
                Password = Resources.DefaultPassword,
                Connection = ConnectionType.Direct
            };
        }
        private ConnectionAuditResult Audit(string filePath)
        {
            FileInfo info = new FileInfo(filePath);
            if (!info.Exists)
            {
                return ConnectionAuditResult.FileDoesntExist; 
            }

            // An empty file is reported as a bad format without LiteDB ever opening it.
            if (info.Length == 0)
            {
                return ConnectionAuditResult.InvalidDbFormat;
            }
            try
            {
                _defaultConnString.Filename = filePath;
                using (LiteDatabase openDb = new LiteDatabase(_defaultConnString))
                {
                    // just run through the process to ensure it opens
                    // don't need to do anything else
                }
                
                // Check if file is read-only AFTER successfully opening
                // Read-only is a valid database state (e.g., viewing transferred sessions)
                // but callers may need to know for write operations
                if (info.IsReadOnly)
                {
                    // Read-only is only checked after a successful open, so a read-only file with
                    // a wrong password still reports the LiteDB error.
                    return ConnectionAuditResult.ReadOnly;
                }
                
                // finished connecting, must have proper password hash.
                return ConnectionAuditResult.Success;
            }
            catch (LiteException ex)
            {
                // this gets thrown for several reasons regardless whether the password is correct or not
                // (invalid guid format, signature failure, ...), so the message decides between the two results
                using (FileStream s = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite)) { s.Close(); }
                // Only this exact message, compared case-insensitively, means a wrong password;
                // any other LiteException counts as a bad format.
                if (string.Equals(ex.Message, Resources.FileNotEncryptedExMsg, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ConnectionAuditResult.InvalidPassword;
                }
                return ConnectionAuditResult.InvalidDbFormat;
            }
            catch (UnauthorizedAccessException)
            {
                // File is read-only (e.g., session.db transferred from another PC)
                // This is a valid database - just can't write to it
                return ConnectionAuditResult.ReadOnly;
            }
            catch (System.IO.IOException ioEx) when ((ioEx.HResult & 0xFFFF) == 32) // ERROR_SHARING_VIOLATION
            {
                // File is locked by another process - this is a VALID database but we can't access it
                return ConnectionAuditResult.Locked;
            }
            catch
            {
                // OK, so if we just don't know, assume wrong file type.
                return ConnectionAuditResult.InvalidDbFormat;
            }
        }

        /// <summary>
        /// Pairs a file path with its audit outcome for Parse.
        /// </summary>
        private class FileAuditResult : IConnectionAuditResult
        {
            public string FilePath { get; internal set; }
            public ConnectionAuditResult Result { get; internal set; }
        }
        private readonly ConnectionString _defaultConnString;

        public bool CanOpen(string filePath, out ConnectionAuditResult reason)
        {
            reason = Audit(filePath);
            // ReadOnly and Locked files return false here even though they are valid databases;
            // use the out reason to tell them apart.
            return reason == ConnectionAuditResult.Success;
        }

        public bool CanOpen(string filePath)
        {
            ConnectionAuditResult reason;
            return CanOpen(filePath, out reason);
        }

        public ConnectionAuditResult Evaluate(string filePath) => Audit(filePath);

        public IReadOnlyList<IConnectionAuditResult> Parse(IEnumerable<string> files)
        {
            List<FileAuditResult> collection = new List<FileAuditResult>();
            // Files are audited one by one in input order, each audited once, and duplicates are
            // kept.
            foreach (string file in files)
            {
                collection.Add(new FileAuditResult
                {
                    FilePath = file,
                    Result = Audit(file),
                });
            }
            // ensure readonly value is persisted
            ReadOnlyCollection<FileAuditResult> result = collection.AsReadOnly();
            return result;
        }
    }
}
