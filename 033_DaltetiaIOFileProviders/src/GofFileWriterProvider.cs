/*
 * Writes GOF text to a path, creating or replacing the file.
 */
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.IO.File.Providers
{
    [Export(typeof(IGofFileWriterProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GofFileWriterProvider : IGofFileWriterProvider
    {
        public void Save(string gofFileContents, string fileLocation)
        {
            using (StreamWriter w = new StreamWriter(fileLocation))
            {
                // WriteLine adds a line terminator after the contents.
                w.WriteLine(gofFileContents);
            }
        }
    }
}
