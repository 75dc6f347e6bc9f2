/*
 * Loads an embedded manifest resource from the executing assembly, gunzips it and deserialises the
 * XML into the requested type.
 */
namespace Daltetia.Data.Providers
{
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Resources;

    using global::Daltetia.Xml;


    /// <summary>
    /// Handles resource fetching
    /// </summary>
    internal static class FetchCompressedResource
    {
        internal static T Fetch<T>(string resourceName)
        {
            using (Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // An unknown resource name gives a null stream, which is reported here as
                // MissingManifestResourceException naming the resource.
                if (strm == null)
                    throw new MissingManifestResourceException("Resource [" + resourceName + "] missing");

                using (GZipStream stream = new GZipStream(strm, CompressionMode.Decompress))
                {
                    // The return sits inside both usings, so both streams are disposed once
                    // deserialisation ends.
                    return XmlFile.Deserialize<T>(stream);
                }
            }

        }
    }
}
