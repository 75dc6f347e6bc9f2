/*
 * Exposes an application-wide Prism composite command for showing a flyout.
 */
using Prism.Commands;

namespace Daltetia.Host.Infrastructure
{
    public interface IApplicationCommands
    {
        CompositeCommand ShowFlyoutCommand { get; }
    }
}
