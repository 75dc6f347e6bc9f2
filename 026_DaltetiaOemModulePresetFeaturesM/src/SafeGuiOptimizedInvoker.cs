using System;
using System.Threading.Tasks;
using System.Windows;
using Daltetia.Host.Infrastructure;

namespace Daltetia.OemModulePreset.Features.Module
{
    /// <summary>
    /// Runs UI work at once when the caller is already on the UI thread; from any other thread the
    /// work is queued through SafeGuiInvoker, which logs failures.
    /// </summary>
    internal static class SafeGuiOptimizedInvoker
    {
        public static Task InvokeAsync(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // Without a running application there is no UI to update.
            if (dispatcher == null) return Task.CompletedTask;

            if (dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }

            return SafeGuiInvoker.InvokeAsync(action);
        }
    }
}
