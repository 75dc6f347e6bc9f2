/*
 * Serializes entity groups into a MemoryStream and reads them back from any Stream. It also lists
 * the entity types and the inbound and outbound binding types involved.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Daltetia.Data
{
   public interface IGroupedEntitiesSerializerProvider
   {
      MemoryStream Serialize(IReadOnlyList<EntityGroupBase> groups);
      IReadOnlyList<EntityGroupBase> Deserialize(Stream stream);
      IEnumerable<Type> EntityTypes { get; }
      IEnumerable<Type> InboundBindingTypes { get; }
      IEnumerable<Type> OutboundBindingTypes { get;}

   }
}
