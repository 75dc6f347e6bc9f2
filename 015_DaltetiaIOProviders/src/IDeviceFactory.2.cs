/*
 * Contract for building physical Garsanix devices over a connection and interface number, each
 * wrapped in a MEF ExportLifetimeContext.
 */
namespace Daltetia.IO.Providers
{
    using System.ComponentModel.Composition;

    interface IDeviceFactory
    {
        /// <summary>
        /// Disposing the returned ExportLifetimeContext releases the exported device, so the caller
        /// owns it.
        /// </summary>
        ExportLifetimeContext<PhysicalGarsanixDevice> Create(IConnection connection, int interfaceNumber);
        ExportLifetimeContext<PhysicalGarsanixDevice> CreateWithoutSync(IConnection connection, int interfaceNumber);
        ExportLifetimeContext<PhysicalGarsanixDevice> CreateFallbackDevice(IConnection connection, int downgradedInterfaceNo);
        /// <summary>
        /// Takes an existing device context and returns a context bound to the given connection.
        /// </summary>
        ExportLifetimeContext<PhysicalGarsanixDevice> ReplaceConnection(IConnection connection, ExportLifetimeContext<PhysicalGarsanixDevice> device);
    }
}
