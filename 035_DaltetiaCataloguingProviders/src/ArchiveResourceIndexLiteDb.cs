/*
 * Declares an exception for a failed schedule item, with the usual message, inner-exception and
 * serialization constructors, and a serializable record that pairs an integer Id with a collection
 * of resource index entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Daltetia.Cataloguing.Providers
{

    public sealed class ScheduleItemFailedException : ApplicationException
    {
        public ScheduleItemFailedException() : base() { }
        public ScheduleItemFailedException(string message) : base(message) { }
        public ScheduleItemFailedException(string message, Exception innerException) : base(message, innerException) { }

        public ScheduleItemFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class ArchiveResourceIndexLiteDb
    {
        public int Id { get; set; }
        public Collection<ArchiveResourceIndexItemBase> Items { get; set; }
        /// <summary>
        /// Items starts as an empty collection rather than null, so entries can be added right
        /// after construction; the public setter still lets it be replaced.
        /// </summary>
        public ArchiveResourceIndexLiteDb()
        {
            Items = new Collection<ArchiveResourceIndexItemBase>();
        }
    }
}
