/*
 * Converts a RootFolder object graph to a byte array and back through one shared BinaryFormatter
 * whose binder is a FolderTreeBinder.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Daltetia.ModuleConfig.Providers
{
  internal static class Serialize
  {
    private static readonly BinaryFormatter _formatter = new BinaryFormatter { Binder = new RetrieveRootFolderTreeProvider.FolderTreeBinder() };

    internal static byte[] SerializeRootFolder(RootFolder folder)
    {
      byte[] folderData;
      using (var ms = new MemoryStream())
      {
        _formatter.Serialize(ms, folder);
        // ToArray returns only the bytes written, not the stream's spare capacity.
        folderData = ms.ToArray();
      }
      return folderData;
    }

    internal static RootFolder DeserializeRootFolder(byte[] folderData)
    {
      using (var ms = new MemoryStream(folderData))
      {
        // The "as" cast yields null, rather than throwing, when the stream holds some other type.
        return _formatter.Deserialize(ms) as RootFolder;
      }
    }
  }
}
