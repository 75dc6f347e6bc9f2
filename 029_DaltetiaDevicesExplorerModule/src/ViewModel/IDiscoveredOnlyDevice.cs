namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    using Daltetia.IO;

    /// <summary>
    /// A device that discovery has heard but that is not connected: it stands in the list until
    /// its connected device replaces it.
    /// </summary>
    internal interface IDiscoveredOnlyDevice : IDevice
    {
    }
}
