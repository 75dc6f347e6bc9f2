/*
 * Extension methods that serialize any non-null object to XML, either as a string or written to a
 * file. The serializer is chosen from the object's runtime type, so a derived object keeps its own
 * members. Serializers come from the shared cache in XmlSerializerRepository.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Daltetia.Xml;

public static class XmlExtension
{
    public static string Serialize(this object @object)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        string xmlString;

        var serializer = XmlSerializerRepository.GetSerializer(@object.GetType());

        MemoryStream stream = null;

        try
        {
            stream = new MemoryStream();

            using (var writer = new XmlTextWriter(stream, Encoding.Default))
            {
                serializer.Serialize(writer, @object);

                // Bytes are decoded with the same Encoding.Default the writer used, so the string
                // matches what was written.
                xmlString = Encoding.Default.GetString(stream.ToArray());
            }
        }
        finally
        {
            stream?.Dispose();
        }

        return xmlString;
    }

    public static void SerializeTo(this object @object, string fileName)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException(nameof(fileName));

        var serializer = XmlSerializerRepository.GetSerializer(@object.GetType());

        // An existing file is truncated rather than appended to, and a missing one is created.
        // FileShare.None keeps other opens out until writing ends.
        using (var stream = new FileStream(fileName, (File.Exists(fileName) ? FileMode.Truncate : FileMode.CreateNew), FileAccess.Write, FileShare.None))
        {
            serializer.Serialize(stream, @object);
        }
    }
}
