/*
 * Turns a RootFolder into bytes and back through one shared BinaryFormatter, whose binder is the
 * FolderTreeBinder nested in RetrieveRootFolderTreeProvider.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
    internal static class Serialize
    {
        private static readonly BinaryFormatter _formatter = new BinaryFormatter { Binder = new RetrieveRootFolderTreeProvider.FolderTreeBinder() };

        internal static byte[] SerializeRootFolder(RootFolder folder)
        {
            byte[] byteContents;
            using (MemoryStream memory = new MemoryStream())
            {
                _formatter.Serialize(memory, folder);
                // ToArray copies only the written bytes, not the stream's spare buffer capacity.
                byteContents = memory.ToArray();
            }
            return byteContents;
        }

        internal static RootFolder DeserializeRootFolder(byte[] folderData)
        {
            using (MemoryStream memory = new MemoryStream(folderData))
            {
                // A payload holding some other type yields null here instead of an exception.
                return _formatter.Deserialize(memory) as RootFolder;
            }
        }
    }
}
