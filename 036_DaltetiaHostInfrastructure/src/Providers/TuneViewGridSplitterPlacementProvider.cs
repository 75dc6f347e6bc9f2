/*
 * Shared MEF export of the splitter state for the tune view, built like the setup view's. The
 * session store is imported under "user.session.isolated.store", and the commands and flags come
 * from the base class.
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
    public sealed class TuneViewGridSplitterPlacementProvider : GridSplitterPlacementProviderBase
    {
        [ImportingConstructor]
        public TuneViewGridSplitterPlacementProvider([Import("user.session.isolated.store")] IUserSessionStateProvider session)
        {
            Provider = session;
        }
    }
}
