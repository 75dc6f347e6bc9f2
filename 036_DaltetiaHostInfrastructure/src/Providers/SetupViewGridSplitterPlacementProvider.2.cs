/*
 * Shared MEF export of the splitter state for the setup view. Its constructor takes the session
 * store imported under the "user.session.isolated.store" contract, and the base class supplies the
 * commands and visibility flags.
 */
using System.ComponentModel.Composition;
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Session;
using Prism.Commands;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SetupViewGridSplitterPlacementProvider : GridSplitterPlacementProviderBase
    {
        [ImportingConstructor]
        public SetupViewGridSplitterPlacementProvider([Import("user.session.isolated.store")] IUserSessionStateProvider session)
        {
            Provider = session;
        }
    }
}
