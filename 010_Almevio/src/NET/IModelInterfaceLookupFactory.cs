namespace Almevio.NET
{
    /// <summary>
    /// Factory object to create a model interface lookup.
    /// </summary>
    public interface IModelInterfaceLookupFactory
    {
        /// <summary>
        /// modelNumber corresponds to IDeviceConnectionDetails.ModelNumber, which selects the
        /// device definition.
        /// </summary>
        IModelInterfaceLookup Create(int modelNumber);
    }
}
