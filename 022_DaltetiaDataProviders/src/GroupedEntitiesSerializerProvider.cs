/*
 * Reads and writes lists of EntityGroupBase with DataContractSerializer. The constructor merges
 * the three DerivedTypesCollection sets for EntityBase, InboundBindingBase and OutboundBindingBase
 * into one HashSet. Each serializer gets that set as known types, together with one
 * GroupedEntitiesDataContractResolverProvider. Serialize and Deserialize each build a new
 * serializer with identical settings, so any change must go to both or written data may not read
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.Data.Providers
{
  [Export(typeof(IGroupedEntitiesSerializerProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class GroupedEntitiesSerializerProvider :
    IGroupedEntitiesSerializerProvider
  {
    private readonly HashSet<Type>
      _allTypes;

    private readonly GroupedEntitiesDataContractResolverProvider _typeResolver;

    private readonly IEnumerable<Type>
      _entityTypes,
      _inboundBindingTypes,
      _outboundBindingTypes;

    public GroupedEntitiesSerializerProvider()
    {
      _entityTypes = new DerivedTypesCollection<EntityBase>();
      _inboundBindingTypes = new DerivedTypesCollection<InboundBindingBase>();
      _outboundBindingTypes = new DerivedTypesCollection<OutboundBindingBase>();

      // Union drops a type that appears in more than one collection, and the HashSet keeps one
      // copy of each type.
      _allTypes = new HashSet<Type>(_entityTypes.Union(_inboundBindingTypes).Union(_outboundBindingTypes));
      _typeResolver = new GroupedEntitiesDataContractResolverProvider();
    }

    public IEnumerable<Type>
      EntityTypes
    {
      // Returns the merged set of all three kinds, not only entity types.
      get { return _allTypes; }
    }

    public IEnumerable<Type>
      InboundBindingTypes
    {
      get { return _inboundBindingTypes; }
    }

    public IEnumerable<Type>
      OutboundBindingTypes
    {
      get { return _outboundBindingTypes; }
    }

    public IReadOnlyList<EntityGroupBase> 
      Deserialize(Stream stream)
    {
      // preserveObjectReferences writes shared or cyclic references once with ids and restores
      // them as the same object. int.MaxValue lifts the limit on object count.
      var
        serializer = new DataContractSerializer(typeof(IReadOnlyList<EntityGroupBase>),
                                                _allTypes,
                                                int.MaxValue,
                                                ignoreExtensionDataObject: false,
                                                preserveObjectReferences: true,
                                                dataContractSurrogate: null,
                                                dataContractResolver: _typeResolver);

      var
        result = serializer.ReadObject(stream);

      return (IReadOnlyList<EntityGroupBase>) result;
    }

    public MemoryStream 
      Serialize(IReadOnlyList<EntityGroupBase> groups)
    {
      var 
        serializer = new DataContractSerializer(typeof(IReadOnlyList<EntityGroupBase>),
                                                _allTypes,
                                                int.MaxValue,
                                                ignoreExtensionDataObject: false,
                                                preserveObjectReferences: true,
                                                dataContractSurrogate: null,
                                                dataContractResolver: _typeResolver);

      var
        result = new MemoryStream();
      // WriteObject leaves the position at the end, so a caller must set Position to 0 before
      // reading the result.
      serializer.WriteObject(result, groups);
    
      return result;
    }
  }
}
