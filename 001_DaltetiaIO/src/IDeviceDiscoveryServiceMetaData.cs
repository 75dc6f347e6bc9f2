namespace Daltetia.IO
{
    /// <summary>
    /// Exposes the associated metadata for the device discovery service.
    /// </summary>
    public interface IDeviceDiscoveryServiceMetaData
    {
        /// <summary>
        /// Metadata used to choose a discovery service without creating it.
        /// </summary>
        string Name { get; }

        bool IsVirtual { get; }
    }
}
