/*
 * Converts between objects of type T and XML held in strings, StringBuilders or an in-memory
 * stream, using cached serializers. The Try methods return false with a default result only when
 * deserialization throws InvalidOperationException; argument errors still reach the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Daltetia.Xml;

public static class XmlString
{
    public static T Deserialize<T>(StringBuilder @object)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        T returnValue;

        var serializer = XmlSerializerRepository.GetSerializer(typeof(T));

        using (var stringReader = new StringReader(@object.ToString()))
        {
            returnValue = (T)serializer.Deserialize(stringReader);
        }

        return returnValue;
    }

    public static bool TryDeserialize<T>(StringBuilder @object, out T result)
    {
        try
        {
            result = Deserialize<T>(@object);

            return true;
        }
        catch (InvalidOperationException)
        {
            result = default;

            return false;
        }
    }

    public static T Deserialize<T>(string @object)
    {
        // A blank or whitespace-only string is rejected with ArgumentNullException as well, not
        // only null.
        if (string.IsNullOrWhiteSpace(@object))
            throw new ArgumentNullException(nameof(@object));

        T returnValue;

        var serializer = XmlSerializerRepository.GetSerializer(typeof(T));

        using (var stringReader = new StringReader(@object))
        {
            returnValue = (T)serializer.Deserialize(stringReader);
        }

        return returnValue;
    }

    public static bool TryDeserialize<T>(string @object, out T result)
    {
        try
        {
            result = Deserialize<T>(@object);

            return true;
        }
        catch (InvalidOperationException)
        {
            result = default;

            return false;
        }
    }

    public static StringBuilder Serialize<T>(T @object)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        var sb = new StringBuilder();

        // StringWriter reports UTF-16 as its encoding, so the XML declaration written into the
        // builder says utf-16. InvariantCulture fixes the writer's format provider.
        using (var stringWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
        {
            XmlSerializerRepository.GetSerializer(typeof(T)).Serialize(stringWriter, @object);
        }

        return sb;
    }

    public static MemoryStream Serialize<T>(T @object, Encoding encoder)
    {
        if (@object == null)
            throw new ArgumentNullException(nameof(@object));

        var stream = new MemoryStream();

        // Because leaveOpen is true, disposing the writer flushes its 1024-character buffer into
        // the MemoryStream without closing the stream.
        using (var stringWriter = new StreamWriter(stream, encoder, 1024, true))
        {
            XmlSerializerRepository.GetSerializer(typeof(T)).Serialize(stringWriter, @object);
        }

        // Rewinding lets the caller read the XML from the start; the caller owns and must dispose
        // the returned stream.
        stream.Seek(0, SeekOrigin.Begin);

        return stream;
    }
}
