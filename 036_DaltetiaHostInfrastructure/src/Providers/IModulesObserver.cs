/*
 * Drive-module tracking contracts: a public observer that exposes the active modules, a sync
 * object, and events for modules and channels being added or removed, plus an internal interface
 * whose Start takes a device supervisor provider.
 */
using System;
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers;

public interface IModulesObserver {
    object SyncObject { get; }
    IEnumerable<DriveModule> ActiveModules { get; }

    event EventHandler<DriveModuleAddedEventArgs> ModuleAdded;
    event EventHandler<DriveModuleRemovedEventArgs> ModuleRemoved;
    event EventHandler<DriveModuleChannelAddedEventArgs> ModuleChannelAdded;
    event EventHandler<DriveModuleChannelRemovedEventArgs> ModuleChannelRemoved;
}

internal interface IModulesObserverInternal {
    void Start(IDeviceSupervisorProvider provider);
}
