/*
 * Turns a model, interface, channel and layer into the full manifest names of an entities resource
 * and its entities-map resource. For each model, two gzip XML indexes are read from this assembly
 * on first use and kept in a concurrent dictionary. Because this is a Shared part, one instance
 * and one cache serve every importer. Each lookup takes the first row that matches all three
 * numbers in each index. A missing index resource throws ResourceException with the model and
 * resource name, and a missing row throws one with all four numbers.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Daltetia.Data.Providers.Properties;
using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class GroupInputLayerResourceIndexes
  {
    /// <summary>
    /// Both indexes are set before the entry is stored, so a cached entry never lacks one.
    /// </summary>
    private class Entry
    {
      public GroupInputLayerEntitiesIndex EntitiesIndex;
      public GroupInputLayerEntitiesIndex EntitiesMapIndex;
    }

    /// <summary>
    /// Keyed by model only; interface, channel and layer are matched inside the lists.
    /// </summary>
    private readonly ConcurrentDictionary<int, Entry> _entitiesIndex = 
      new ConcurrentDictionary<int, Entry>();

    public void
      GetResourceName(int modelNumber, 
                      int interfaceNumber,
                      int channelNumber,
                      int layerNumber,
                      out string entitiesResourceName,
                      out string entitiesMapResourceName)
    {
      Entry 
        entryX;

      // A cached model skips the load, and its lookups below throw the same ResourceException
      // as after a fresh load.
      if (!_entitiesIndex.TryGetValue(modelNumber, out entryX))
      {
        // For model 12 the first name ends in "device.12.group.input.layer.entities.index.gz". If
        // either load throws, nothing is cached and the next call tries again.
        entryX = new Entry
        {
          EntitiesIndex = FetchIndex(modelNumber, "Daltetia.Data.Providers.Resources.device." + modelNumber + ".group.input.layer.entities.index.gz"),
          EntitiesMapIndex = FetchIndex(modelNumber, "Daltetia.Data.Providers.Resources.device." + modelNumber + ".group.input.layer.entities.map.index.gz")
        };

        // When two callers miss at once, both load. Only the first entry is kept, and the other
        // caller still finishes with its own copy.
        _entitiesIndex.TryAdd(modelNumber, entryX);
      }


      // Duplicate rows are allowed; the first in file order wins.
      var
        entitiesIndexItem = entryX.EntitiesIndex.Items.FirstOrDefault(i => i.ChannelNumber == channelNumber &&
                                                                           i.LayerNumber == layerNumber &&
                                                                           i.InterfaceNo == interfaceNumber);

      if (entitiesIndexItem == null)
      {
        var 
          ex = new ResourceException(Resources.ExceptionMessage6);
        ex.Data[Resources.ModelNumberDataKey]     = modelNumber;
        ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;
        ex.Data[Resources.LayerNumberDataKey]     = layerNumber;
        ex.Data[Resources.ChannelNumberDataKey]   = channelNumber;

        throw ex;
      }

      var
        entitiesMapIndexItem = entryX.EntitiesMapIndex.Items.FirstOrDefault(i => i.ChannelNumber == channelNumber &&
                                                                                 i.LayerNumber == layerNumber &&
                                                                                 i.InterfaceNo == interfaceNumber);
  
      if (entitiesMapIndexItem == null)
      {
        var
          ex = new ResourceException(Resources.ExceptionMessage7);
        ex.Data[Resources.ModelNumberDataKey]     = modelNumber;
        ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;
        ex.Data[Resources.LayerNumberDataKey]     = layerNumber;
        ex.Data[Resources.ChannelNumberDataKey]   = channelNumber;

        throw ex;
      }

      // The outputs are assigned only here, after both rows are found.
      entitiesResourceName = "Daltetia.Data.Providers.Resources." + entitiesIndexItem.ResourceKey;
      entitiesMapResourceName = "Daltetia.Data.Providers.Resources." + entitiesMapIndexItem.ResourceKey;
    }

    /// <summary>
    /// modelNumber only goes into the exception data. The stream is disposed through the GZipStream
    /// on success or failure.
    /// </summary>
    private GroupInputLayerEntitiesIndex
      FetchIndex(int modelNumber, string entitiesResKey)
    {
      var
        st = GetType().Assembly.GetManifestResourceStream(entitiesResKey);
      
      if (st == null)
      {
        var 
          ex = new ResourceException(Resources.ExceptionMessage5);
        ex.Data[Resources.ModelNumberDataKey]   = modelNumber;
        ex.Data[Resources.ResourceKeyDataKey]   = entitiesResKey;

        throw ex;
      }
  
      using (st)
      {
        using (Stream
          result = new GZipStream(st, CompressionMode.Decompress))
        {
          return XmlFile.Deserialize<GroupInputLayerEntitiesIndex>(result);
        }  
      }
    }
  }
}
