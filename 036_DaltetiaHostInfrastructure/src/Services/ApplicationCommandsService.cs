using System.ComponentModel.Composition;
using Prism.Commands;

namespace Daltetia.Host.Infrastructure.Services
{
    /// <summary>
    /// Holds the application-wide composite commands; FlyoutService registers its show-flyout
    /// command here.
    /// </summary>
    [Export(typeof(IApplicationCommands))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ApplicationCommandsService : IApplicationCommands
    {
        public CompositeCommand ShowFlyoutCommand { get; } = new CompositeCommand();
    }
}
