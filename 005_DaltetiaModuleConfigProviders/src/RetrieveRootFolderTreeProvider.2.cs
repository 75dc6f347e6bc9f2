/*
 * Reads the drive module's stored configuration from a LiteDB database: the folder tree, the user
 * library info and the master library info, each kept as the document with id 1 in its own
 * collection named by a resource string. Each read has two overloads. The LiteDbConnection ones
 * throw a DriveModuleLibraryException carrying the database path when the document is absent, and
 * the ILiteDatabase ones make no such check. The folder tree is stored as BinaryFormatter bytes in
 * RootFolderLiteDb.Folders. Both Fetch overloads hand the record to Deserialize, which restricts
 * bound types through FolderTreeBinder and then runs NodeLinkerProvider.Parse over the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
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
            // Each collection holds one document under id 1, and FindById returns null when it is
            // missing, which the check below turns into an exception.
            RootFolderLiteDb match = storeCollection.FindById(1);
            if (match == null)
            {
                Exception exception =
                    new DriveModuleLibraryException(
                        Resources.FolderStructureDocMissing);
                // The database file path is attached to the exception's Data under the DbFileName
                // key, so a handler can tell which file lacked the document.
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
            // Unlike the LiteDbConnection overload, there is no missing-document check here, and
            // the FindById result goes straight to Deserialize.
            RootFolderLiteDb match = storeCollection.FindById(1);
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
            UserLibraryInfoLiteDb match = storeCollection.FindById(1);
            // When the document with id 1 is absent, the null from FindById is returned as is.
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
            MasterLibraryInfoLiteDb match = storeCollection.FindById(1);
            return match;
        }

        public RootFolder Deserialize(RootFolderLiteDb match)
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new FolderTreeBinder() };
            // The stream wraps the stored bytes directly, and disposing it when the block exits
            // also covers the path where Deserialize throws.
            using (MemoryStream ms = new MemoryStream(match.Folders))
            {
                RootFolder folders = (RootFolder) bf.Deserialize(ms);
                NodeLinkerProvider link = new NodeLinkerProvider();
                // The tree is passed through NodeLinkerProvider.Parse before it is returned, so
                // callers only ever see it after that pass.
                link.Parse(folders);
                return folders;
            }
        }

        /// <summary>
        ///     Binds only the types a stored folder tree holds; any other type makes Deserialize throw.
        ///     The assembly version is not compared, so trees written by other builds still read.
        /// </summary>
        internal sealed class FolderTreeBinder : SerializationBinder
        {
            private static readonly Type[] Allowed =
            {
                typeof(RootFolder), typeof(Folder), typeof(DriveModulePresetInfo), typeof(NodeBase), typeof(NodeBase[]), typeof(List<NodeBase>)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the type name is compared and assemblyName is ignored, so a listed type
                // matches under any assembly name. With no match the SerializationException
                // surfaces from bf.Deserialize in Deserialize.
                return Allowed.FirstOrDefault(t => WithoutVersion(t.FullName) == WithoutVersion(typeName))
                    ?? throw new SerializationException("Unexpected type in the folder tree: " + typeName);
            }

            /// <summary>
            /// Removes everything from ", Version=" up to the next "]" or the end of the string,
            /// which also drops the Culture and PublicKeyToken parts after it. A generic name such
            /// as List`1[[NodeBase, Asm, Version=..., Culture=..., PublicKeyToken=...]] becomes
            /// List`1[[NodeBase, Asm]], while a plain name like Folder is unchanged.
            /// </summary>
            private static string WithoutVersion(string typeName) => Regex.Replace(typeName, @", Version=[^\]]*", string.Empty);
        }
    }

    [Serializable]
    [DebuggerDisplay("Key={Id}")]
    public sealed class RootFolderLiteDb
    {
        /// <summary>
        /// This is the document key, and the readers above look the record up by id 1.
        /// </summary>
        [BsonId] public int Id { get; set; }

        public DateTime UpdatedOn { get; set; }

        /// <summary>
        /// Holds the BinaryFormatter bytes of a RootFolder that Deserialize reads back; UpdatedOn
        /// is not read by the readers above.
        /// </summary>
        public byte[] Folders { get; set; }
    }
}
