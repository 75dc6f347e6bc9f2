/*
 * Static helpers that read and write XML files and streams for a type T, using serializers cached
 * by XmlSerializerRepository. Each Try method wraps its throwing counterpart and turns any
 * exception, argument errors included, into false with a default result. Serialization here
 * follows the static type T, not the object's runtime type as the extension methods do.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Daltetia.Xml;

public static class XmlFile
{
    public static bool TryDeserialize<T>(string fileName, out T result)
    {
        try
        {
            result = Deserialize<T>(fileName);

            return true;
        }
        catch (Exception)
        {
            result = default;

            return false;
        }
    }

    public static bool TryDeserialize<T>(Stream stream, out T result)
    {
        try
        {
            result = Deserialize<T>(stream);

            return true;
        }
        catch (Exception)
        {
            result = default;

            return false;
        }
    }

    public static T Deserialize<T>(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException(nameof(fileName));

        T returnValue;

        var serializer = XmlSerializerRepository.GetSerializer(typeof(T));

        // The whole file is read into memory as text first, and the XML is then parsed from that
        // string.
        using (var openText = File.OpenText(fileName))
        using (var stringReader = new StringReader(openText.ReadToEnd()))
        {
            returnValue = (T)serializer.Deserialize(stringReader);
        }

        return returnValue;
    }

    public static T Deserialize<T>(Stream @object)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        T returnValue;

        var serializer = XmlSerializerRepository.GetSerializer(typeof(T));

        // Disposing the StreamReader also closes the caller's stream, so the stream can't be
        // reused after this call.
        using (var streamReader = new StreamReader(@object))
        {
            returnValue = (T)serializer.Deserialize(streamReader);
        }

        return returnValue;
    }

    public static void Serialize<T>(T @object, string fileName)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException("filename");

        var serializer = XmlSerializerRepository.GetSerializer(typeof(T));

        // An existing file is truncated instead of appended to. FileShare.None blocks other
        // readers and writers until the using declaration disposes at method end.
        using var fileStream = new FileStream(fileName, (File.Exists(fileName) ? FileMode.Truncate : FileMode.CreateNew), FileAccess.Write, FileShare.None);
        serializer.Serialize(fileStream, @object);
    }

    public static void Serialize<T>(T @object, Stream stream)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        if (stream == null)
            throw new ArgumentNullException(nameof(stream));

        var serializer = XmlSerializerRepository.GetSerializer(typeof(T));

        // Writes at the stream's current position and leaves the stream open and not rewound; the
        // caller keeps ownership of it.
        serializer.Serialize(stream, @object);
    }
}
