/*
 * Builds a physical device view model through MEF. Each call makes a new catalog of this assembly
 * and a new container, registers the device under the contract name "Device", then resolves the
 * view model from that container.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

using Daltetia.IO;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    [Export(typeof(PhysicalDeviceViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class PhysicalDeviceViewModelFactory
    {
        internal PhysicalDeviceViewModel Create(IDevice device)
        {
            var catalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue("Device", device);

            return container.GetExportedValue<PhysicalDeviceViewModel>();
        }
    }
}
