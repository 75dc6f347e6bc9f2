/*
 * Event data that carries the activated group's view model, which only this assembly can set.
 */
using System;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

internal sealed class GroupActivatedEventArgs : EventArgs
{
    public GroupViewModel ViewModel { get; internal set; }
}
