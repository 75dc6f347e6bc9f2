/*
 * Metadata view for discovery service exports: a name, and whether the service is virtual.
 */
namespace Daltetia.IO
{
    public interface IDeviceDiscoveryServiceMetaData
    {     
        string Name { get; }
        bool IsVirtual { get; }
    }
}
