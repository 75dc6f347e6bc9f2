/*
 * Runs callbacks on the WPF UI thread. Post runs the action inline when the current poster reports
 * access and otherwise hands it to the poster to queue. The settable Poster property lets another
 * poster replace the WPF one. The WPF poster treats a missing Application as having access, so
 * with no Application the work runs at once.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    internal static class GroupsUiMarshaller
    {
        internal interface IUiPoster
        {
            bool HasAccess { get; }
            void Post(Action action);
        }

        internal static IUiPoster Poster { get; set; } = WpfPoster.Instance;

        public static void Post(Action action)
        {
            var poster = Poster;
            if (poster.HasAccess) action();
            else poster.Post(action);
        }

        private sealed class WpfPoster : IUiPoster
        {
            public static readonly WpfPoster Instance = new WpfPoster();

            private static Dispatcher? UiDispatcher => Application.Current?.Dispatcher;
            public bool HasAccess => UiDispatcher is null || UiDispatcher.CheckAccess();
            public void Post(Action action)
            {
                var d = UiDispatcher;
                // BeginInvoke queues the action and returns without waiting for it to finish.
                if (d is null) action(); else d.BeginInvoke(action);
            }
        }
    }
}
