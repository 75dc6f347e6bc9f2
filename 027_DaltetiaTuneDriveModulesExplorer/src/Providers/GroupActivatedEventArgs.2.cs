/*
 * Event data that carries the GroupViewModel of an activated group; only code in this assembly can
 * set it.
 */
using System.Diagnostics.CodeAnalysis;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers {

    [ExcludeFromCodeCoverage]
    internal sealed class GroupActivatedEventArgs: System.EventArgs {
        public GroupViewModel ViewModel { get; internal set; }
    }
}
