namespace Daltetia.IO.Providers
{
    using System.ComponentModel.Composition;

    /// <summary>
    /// This interface defines an abstraction for mediating instantiations of physical device instances.
    /// </summary>
    interface IDeviceFactory
    {
        /// <summary>
        /// Each method returns an ExportLifetimeContext, which the caller owns and must dispose to
        /// release that device export.
        /// </summary>
        ExportLifetimeContext<PhysicalGarsanixDevice> Create(IConnection connection, int interfaceNumber);

        ExportLifetimeContext<PhysicalGarsanixDevice> CreateWithoutSync(IConnection connection, int interfaceNumber);

        ExportLifetimeContext<PhysicalGarsanixDevice> CreateFallbackDevice(IConnection connection, int downgradedInterfaceNo);

        ExportLifetimeContext<PhysicalGarsanixDevice> ReplaceConnection(IConnection connection, ExportLifetimeContext<PhysicalGarsanixDevice> device);
    }
}
