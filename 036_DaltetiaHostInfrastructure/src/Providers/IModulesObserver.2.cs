/*
 * Public contract for watching drive modules and their channels as they are added or removed, with
 * an internal start hook.
 */
using Daltetia.IO;
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal interface IModulesObserverInternal
    {
        /// <summary>
        /// Takes the device supervisor provider to observe.
        /// </summary>
        void Start(IDeviceSupervisorProvider provider);
    }

    public interface IModulesObserver
    {
        object SyncObject { get; }
        IEnumerable<DriveModule> ActiveModules { get; }

        event System.EventHandler<DriveModuleAddedEventArgs> ModuleAdded;
        event System.EventHandler<DriveModuleRemovedEventArgs> ModuleRemoved;
        event System.EventHandler<DriveModuleChannelAddedEventArgs> ModuleChannelAdded;
        event System.EventHandler<DriveModuleChannelRemovedEventArgs> ModuleChannelRemoved;
    }
}
