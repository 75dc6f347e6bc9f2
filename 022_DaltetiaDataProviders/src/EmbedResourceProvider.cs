/*
 * Reads embedded resources of this assembly under the "Daltetia.Data.Providers.Resources." prefix
 * and turns gzip-compressed XML into objects. Fetch returns null for an unknown name, and
 * Decompress disposes the stream it is given.
 */
using System.IO;
using System.IO.Compression;
using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
  internal sealed class EmbedResourceProvider
  {
    public T
      Decompress<T>(Stream compressedResource)
    {
      using (compressedResource)
      {
        using (Stream
          result = new GZipStream(compressedResource, CompressionMode.Decompress))
        {
          return XmlFile.Deserialize<T>(result);
        }
      }
    }

    public Stream
      Fetch(string resourceName)
    {
      var
        fullName = "Daltetia.Data.Providers.Resources." + resourceName;

      return GetType().Assembly.GetManifestResourceStream(fullName);
    }
  }
}
