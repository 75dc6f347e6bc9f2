/*
 * Declares a Prism event that carries the explorer item that was dropped.
 */
using Prism.Events;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

namespace Daltetia.TuneDriveModules.Explorer.Module
{
    internal class ModuleDroppedEvent : PubSubEvent<ExplorerItemViewModelBase>
    {
        
    }
}
