using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Reads documents stored under Id 1. The LiteDbConnection overloads throw when that document
    /// is absent; the ILiteDatabase overloads do no such check.
    /// </summary>
    internal sealed class RetrieveRootFolderTreeProvider
    {
        /// <summary>
        ///     Fetch the folder structure for the DM.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public RootFolder Fetch(LiteDbConnection connection)
        {
            ILiteCollection<RootFolderLiteDb> storeCollection = connection.Db.GetCollection<RootFolderLiteDb>(
                Resources.FolderStructureCollection);
            // The folder tree lives in a single document with Id 1; no other id is read here.
            RootFolderLiteDb match = storeCollection.FindById(1);
            if (match == null)
            {
                Exception exception =
                    new DriveModuleLibraryException(
                        Resources.FolderStructureDocMissing);
                // The database path goes into the exception data so the failing file can be
                // identified.
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }

            return Deserialize(match);
        }

        /// <summary>
        ///     Fetch the user library info for the DM.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public UserLibraryInfoLiteDb FetchUserInfo(LiteDbConnection connection)
        {
            ILiteCollection<UserLibraryInfoLiteDb> storeCollection = connection.Db.GetCollection<UserLibraryInfoLiteDb>(
                Resources.UserLibraryInfo);
            UserLibraryInfoLiteDb match = storeCollection.FindById(1);
            if (match == null)
            {
                Exception exception =
                    new DriveModuleLibraryException(Resources.UserLibraryInfoDocMissing);
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }

            return match;
        }

        /// <summary>
        ///     Fetch the master library info for the DM.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public MasterLibraryInfoLiteDb FetchMasterInfo(LiteDbConnection connection)
        {
            ILiteCollection<MasterLibraryInfoLiteDb> storeCollection = connection.Db.GetCollection<MasterLibraryInfoLiteDb>(
                Resources.MasterLibraryInfo);
            MasterLibraryInfoLiteDb match = storeCollection.FindById(1);
            if (match == null)
            {
                Exception exception =
                    new DriveModuleLibraryException(Resources.MasterLibraryInfoDocMissing);
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }

            return match;
        }

        /// <summary>
        ///     Fetch the folder structure for the DM.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public RootFolder Fetch(ILiteDatabase connection)
        {
            ILiteCollection<RootFolderLiteDb> storeCollection = connection.GetCollection<RootFolderLiteDb>(
                Resources.FolderStructureCollection);
            RootFolderLiteDb match = storeCollection.FindById(1);
            // There is no missing-document check in this overload; match goes straight to
            // Deserialize.
            return Deserialize(match);
        }

        /// <summary>
        ///     Fetch the user library info for the DM.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public UserLibraryInfoLiteDb FetchUserInfo(ILiteDatabase connection)
        {
            ILiteCollection<UserLibraryInfoLiteDb> storeCollection = connection.GetCollection<UserLibraryInfoLiteDb>(
                Resources.UserLibraryInfo);
            // Returns null when no document with Id 1 exists, so callers must check.
            UserLibraryInfoLiteDb match = storeCollection.FindById(1);
            return match;
        }

        /// <summary>
        ///     Fetch the master library info for the DM.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public MasterLibraryInfoLiteDb FetchMasterInfo(ILiteDatabase connection)
        {
            ILiteCollection<MasterLibraryInfoLiteDb> storeCollection = connection.GetCollection<MasterLibraryInfoLiteDb>(
                Resources.MasterLibraryInfo);
            // Returns null when no document with Id 1 exists, so callers must check.
            MasterLibraryInfoLiteDb match = storeCollection.FindById(1);
            return match;
        }

        /// <summary>
        /// Rebuilds the tree from the BinaryFormatter bytes in Folders. match and its Folders must
        /// be non-null, since MemoryStream rejects a null buffer.
        /// </summary>
        public RootFolder Deserialize(RootFolderLiteDb match)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream(match.Folders))
            {
                RootFolder folders = (RootFolder) bf.Deserialize(ms);
                NodeLinkerProvider link = new NodeLinkerProvider();
                // Parse runs before the tree is returned, so callers only ever receive a tree that
                // has been through NodeLinkerProvider.
                link.Parse(folders);
                return folders;
            }
        }
    }

    /// <summary>
    /// The same type is used for both the main folder document and the undo log records.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Key={Id}")]
    public sealed class RootFolderLiteDb
    {
        [BsonId] public int Id { get; set; }

        public DateTime UpdatedOn { get; set; }

        /// <summary>
        /// Holds the BinaryFormatter output of a RootFolder as written by
        /// UpdateFoldersProvider.ToArray; both sides must use the same format.
        /// </summary>
        public byte[] Folders { get; set; }
    }
}
