namespace Daltetia.IO
{
    /// <summary>
    /// Exposes the associated metadata for the device supervisor.
    /// </summary>
    public interface IDeviceSupervisorProviderMetaData
    {
        /// <summary>
        /// Matches the Name supplied through the export attribute.
        /// </summary>
        string Name { get; }

        bool IsVirtual { get; }
    }
}
