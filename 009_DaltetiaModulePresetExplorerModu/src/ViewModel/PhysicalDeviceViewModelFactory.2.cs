/*
 * Builds each PhysicalDeviceViewModel through a new MEF container over the executing assembly,
 * with the given device exported under the contract name "Device". Because a new container is made
 * per call, parts marked shared are shared only within one view model's composition.
 */
using System.ComponentModel.Composition;

using Daltetia.Diagnostics;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// Factory for <see cref="PhysicalDeviceViewModel"/> objects.
    /// </summary>
    [Export(typeof(PhysicalDeviceViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class PhysicalDeviceViewModelFactory
    {
        internal PhysicalDeviceViewModel Create(IO.IDevice device)
        {
            var ac = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            var container = new CompositionContainer(ac);

            AttributedModelServices.ComposeExportedValue(container, "Device", device);

            return container.GetExportedValue<PhysicalDeviceViewModel>();
        }
    }
}
