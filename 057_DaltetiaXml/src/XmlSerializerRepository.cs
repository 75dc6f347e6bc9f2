/*
 * Caches one XmlSerializer per type in a thread-safe dictionary. When two first calls for a type
 * race, each builds its own serializer, and only the instance from the first TryAdd stays cached.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace Daltetia.Xml;

internal static class XmlSerializerRepository
{
    private static readonly ConcurrentDictionary<Type, XmlSerializer> Repository = new();

    public static XmlSerializer GetSerializer(Type type)
    {
        if (Repository.TryGetValue(type, out var serializer))
            return serializer;

        serializer = new XmlSerializer(type);
        Repository.TryAdd(type, serializer);

        return serializer;
    }
}
