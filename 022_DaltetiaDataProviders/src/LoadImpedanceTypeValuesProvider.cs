/*
 * Looks up the load impedance type enumerations for a device model and interface number. A
 * compressed master index is read from the embedded resources once, on the first Fetch, and kept
 * for the life of this Shared part. Fetch needs exactly one master row whose model matches and
 * whose inclusive interface range contains the number. No match throws
 * DeviceNotSupportedException, and several matches throw InvalidOperationException. The chosen
 * resource is decompressed on every call and turned into one result per item, each with its key
 * and value pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data.Providers.Properties;

namespace Daltetia.Data.Providers
{
  [Export(typeof(ILoadImpedanceTypeValuesProvider))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class LoadImpedanceTypeValuesProvider : 
    ILoadImpedanceTypeValuesProvider
  {
    /// <summary>
    /// The name is relative to the resource prefix; EmbedResourceProvider.Fetch adds it.
    /// </summary>
    internal const string
      MasterIndexResourceName = "load.impedance.type.enum.master.index.gz";
  
    private readonly Lazy<LoadImpedanceTypeEnumsMasterIndex>
      _masterIndex;

    public LoadImpedanceTypeValuesProvider() : this(MasterIndexResourceName)
    {
    }
    
    /// <summary>
    /// Takes a different master index name, still looked up under the same prefix.
    /// </summary>
    internal LoadImpedanceTypeValuesProvider(string masterIndexResourceName)
    {
      // Lazy in its default thread-safe mode runs the load at most once. If the load throws, the
      // same exception is rethrown on every later access.
      _masterIndex = new Lazy<LoadImpedanceTypeEnumsMasterIndex>(() =>
        {
          var 
            provider = new EmbedResourceProvider();
          var 
            compressedMasterIndex = provider.Fetch(masterIndexResourceName);
      
          if (compressedMasterIndex == null)
          {
            var 
              ex = new ResourceException(Resources.loadImpedanceTypeEnumsMasterIndexMissingExMsg);
            ex.Data["masterIndexResourceName"] = masterIndexResourceName;

            throw ex;
          }
       
          var
            result = provider.Decompress<LoadImpedanceTypeEnumsMasterIndex>(compressedMasterIndex);
          
          return result;
        });
    }

    public IEnumerable<ILoadImpedanceTypeEnumerations> 
      Fetch(int deviceModelNo, int interfaceNumber)
    {
      // This is a deferred query, enumerated once by Count and again by First. With rows for model
      // 7 from 1 to 4 and model 7 from 5 to 8, interface 5 goes to the second row; overlapping
      // ranges reach the default case.
      var 
        item = _masterIndex.Value.Items.Where(i => i.ModelNumber == deviceModelNo)
                                       .Where(i => interfaceNumber >= i.FromInterfaceNo && interfaceNumber <= i.ToInterfaceNo);

      switch (item.Count())
      {
        case 0:
        {
          var
            ex = new DeviceNotSupportedException();
          ex.Data[Resources.ModelNumberDataKey] = deviceModelNo;
          ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;

          throw ex;
        }
        case 1:
        {
          var 
            indexItem = item.First();
          var
            provider = new EmbedResourceProvider();
          var 
            resourceCompressed = provider.Fetch(indexItem.ResourceKey);
      
          if (resourceCompressed == null)
          {
            var 
              ex = new ResourceException(Resources.loadImpedanceTypeEnumsResourceMissingExMsg);
            ex.Data[Resources.ResourceKeyDataKey] = indexItem.ResourceKey;
            ex.Data[Resources.ModelNumberDataKey] = deviceModelNo;
            ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;

            throw ex;
          }
       
          var
            resource = provider.Decompress<LoadImpedanceTypeEnumsResource>(resourceCompressed);
          var 
            result = new List<LoadImpedanceTypeEnumsResult>();

          foreach (var 
            enumResourceItem in resource.BridgeLoadImpedanceTypeItems)
          {
            // The list is attached to SourceEnums before it is filled. Entries added below still
            // show through, because it is the same object.
            var
              enumResults = new List<LoadImpedanceTypeItemResult>();
            var
              itemResult = new LoadImpedanceTypeEnumsResult
              {
                IsBridged = enumResourceItem.IsBridged,
                SourceEnums = enumResults,
                _dbugInfo = string.Format("Channel: {0}, {1} items(s) for model {2} i/f no: {3} [{4}]", 
                  enumResourceItem.IsBridged, enumResults.Count(), deviceModelNo, interfaceNumber, typeof(ILoadImpedanceTypeEnumerations).Name)
              };
          
            result.Add(itemResult);
            foreach (var 
              resourceItem in enumResourceItem.Items)
            {
              enumResults.Add(new LoadImpedanceTypeItemResult
                {
                  Key = resourceItem.Key,
                  Value = resourceItem.Value
                });
            }
          }
          
          // A new list is built on each call; only the master index is cached.
          return result;
        }
        default:
        {
          var ex = new InvalidOperationException();
          ex.Data[Resources.ModelNumberDataKey] = deviceModelNo;
          ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;
      
          throw ex;
        }
      }
    }
  }
}
