/*
 * An empty, MEF-exported class with no members or behaviour.
 */
namespace Daltetia.Host.Providers
{
    using System.ComponentModel.Composition;

    using Daltetia.Diagnostics;

    [Export]
    internal sealed class LoggingProvider
    {
    }
}
