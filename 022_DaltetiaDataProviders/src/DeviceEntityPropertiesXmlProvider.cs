/*
 * Loads the stored entity properties for one device model and interface. The pair must appear in
 * the resources' device master list, or DeviceNotSupportedException is thrown. A gzip resource
 * named from both numbers is then decompressed and read as DeviceEntityProperties XML. Every
 * failure puts the model and interface numbers in the exception's Data.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Daltetia.Data.Providers.Properties;
using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
  [Export(typeof(IDeviceEntityPropertiesProvider))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DeviceEntityPropertiesXmlProvider :
    IDeviceEntityPropertiesProvider
  {
    private readonly ResourcesProvider _resources;

    [ImportingConstructor]
    public DeviceEntityPropertiesXmlProvider(ResourcesProvider resources)
    {
      _resources = resources;
    }

    public DeviceEntityProperties 
      Fetch(int modelNumber, int interfaceNumber)
    {   
      if (!_resources.DeviceMasterList.Any(i => i.ModelNumber == modelNumber &&
                                                i.InterfaceNumber == interfaceNumber))
      {
        var ex = new DeviceNotSupportedException();
        ex.Data[Resources.ModelNumberDataKey] = modelNumber;
        ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;

        throw ex;
      }

      // For model 12 and interface 3 the name is "device.entity.properties.12.3.gz".
      var   
        t = "device.entity.properties." + modelNumber + "." + interfaceNumber + ".gz";
      var   
        r = _resources.Fetch(t);
      
      // A null stream means the resource is missing even though the master list names the device.
      if (r == null)
      {  
        var ex = new ResourceException(Resources.DeviceEntitiesInfoResourceMissingExMsg);
        ex.Data[Resources.ModelNumberDataKey] = modelNumber;
        ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;

        throw ex;
      }

      DeviceEntityProperties
        res;
      // Both usings release the resource stream whether deserialization succeeds or throws.
      using (r)
      {
        using (Stream
          stream = new GZipStream(r, CompressionMode.Decompress))
        {
          res = XmlFile.Deserialize<DeviceEntityProperties>(stream);
        }
      }

      // Rejects a resource whose content describes a different device than its name, throwing
      // SerializationException.
      if (res.InterfaceNumber != interfaceNumber || res.ModelNumber != modelNumber)
      {
        var ex = new SerializationException();
          ex.Data[Resources.ModelNumberDataKey] = modelNumber;
          ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;

        throw ex;
      }
      
      return res;
    }
  }
}
