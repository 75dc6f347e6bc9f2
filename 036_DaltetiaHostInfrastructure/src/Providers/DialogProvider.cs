/*
 * Shows MahApps message dialogs on the application's main window from any calling thread. The
 * convenience overloads fill in an empty message, Affirmative style or resource text. Each one
 * funnels into one of two dispatcher-marshalled methods, and those return Negative when the main
 * window is not a MetroWindow. ConfirmAsync reduces the result to a bool.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Daltetia.Host.Infrastructure.Properties;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(DialogProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DialogProvider
    {
        public async Task<MessageDialogResult> ShowMessageAsync(string title)
        {
            return await ShowMessageAsync(title, String.Empty, MessageDialogStyle.Affirmative);
        }

        public async Task<MessageDialogResult> ShowMessageAsync(string title, string message)
        {
            return await ShowMessageAsync(title, message, MessageDialogStyle.Affirmative);
        }

        public async Task<MessageDialogResult> ShowMessageAsync(string title, string message, MessageDialogStyle dialogStyle)
        {
            // InvokeAsync with an async lambda yields an operation whose result is itself a task.
            // Unwrap exposes that inner task, so callers wait for the user's answer and not just
            // for the lambda to start. This path uses the window's own MetroDialogOptions.
            return await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                if (Application.Current.MainWindow is MetroWindow metroWindow)
                    return await metroWindow.ShowMessageAsync(title, message, dialogStyle, metroWindow.MetroDialogOptions);
                // Without a MetroWindow no dialog can be shown, so the call reports Negative,
                // which ConfirmAsync reads as not confirmed.
                return MessageDialogResult.Negative;
            }).Task.Unwrap();
        }

        public async Task<MessageDialogResult> ShowMessageAsync(string title, MessageDialogStyle dialogStyle)
        {
            return await ShowMessageAsync(title, String.Empty, dialogStyle);
        }

        /// <summary>
        /// Passes CancellationToken.None, so a dialog opened through this overload cannot be
        /// cancelled.
        /// </summary>
        public Task<MessageDialogResult> ShowMessageAsync(
            string title,
            string message,
            MessageDialogStyle dialogStyle,
            MetroDialogSettings settings)
        {
            return ShowMessageAsync(title, message, dialogStyle, settings, CancellationToken.None);
        }

        public async Task<MessageDialogResult> ShowMessageAsync(
            string title,
            string message,
            MessageDialogStyle dialogStyle,
            MetroDialogSettings settings,
            CancellationToken cancellation)
        {
            // The token goes to the dispatcher so a queued call can be cancelled before it runs.
            // The check inside the lambda covers a cancellation that arrives after queueing but
            // before the dialog opens. Once the dialog is showing, the token is no longer
            // consulted.
            return await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                cancellation.ThrowIfCancellationRequested();
                if (Application.Current.MainWindow is MetroWindow metroWindow)
                    return await metroWindow.ShowMessageAsync(title, message, dialogStyle, settings);
                return MessageDialogResult.Negative;
            }, DispatcherPriority.Normal, cancellation).Task.Unwrap();
        }

        public async Task<MessageDialogResult> NotImplementedYetAsync()
        {
            return await ShowMessageAsync(
                Resource.NotImplementedTitle,
                Resource.UnderDevelopmentMsg,
                MessageDialogStyle.Affirmative);
        }
        public async Task<MessageDialogResult> NotImplementedYetAsync(string message)
        {
            return await ShowMessageAsync(
                Resource.NotImplementedTitle,
                message,
                MessageDialogStyle.Affirmative);
        }

        public async Task<MessageDialogResult> CommingSoonAsync()
        {
            return await ShowMessageAsync(
                Resource.FeatureComingSoonTitle,
                Resource.FeatureComingSoonMsg,
                MessageDialogStyle.Affirmative);
        }

        public async Task<bool> ConfirmAsync(string title, string message)
        {
            var result = await ShowMessageAsync(title, message, MessageDialogStyle.AffirmativeAndNegative);
            // Only Affirmative counts as confirmed.
            return result == MessageDialogResult.Affirmative;
        }
    }
}
