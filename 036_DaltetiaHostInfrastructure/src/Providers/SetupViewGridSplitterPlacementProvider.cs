/*
 * Defines two shared placement providers, one for the tune view and one for the setup view. Each
 * stores the session state store imported under the "user.session.isolated.store" contract name.
 * Because they are shared, every importer of either type gets the same placement state.
 */
using System.ComponentModel.Composition;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class TuneViewGridSplitterPlacementProvider : GridSplitterPlacementProviderBase
    {
        [ImportingConstructor]
        public TuneViewGridSplitterPlacementProvider([Import("user.session.isolated.store")] IUserSessionStateProvider session)
        {
            Provider = session;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SetupViewGridSplitterPlacementProvider : GridSplitterPlacementProviderBase
    {
        [ImportingConstructor]
        public SetupViewGridSplitterPlacementProvider([Import("user.session.isolated.store")]
                                                      IUserSessionStateProvider session)
        {
            Provider = session;
        }
    }
}
