/*
 * Shows MahApps Metro message dialogs on the application's main window and returns the button the
 * user chose. Every call is marshalled through the application dispatcher, so callers on any
 * thread get the same behaviour. The shorter overloads only fill in an empty message or the
 * Affirmative style, and the resource-based helpers pass fixed title and message strings. All of
 * them funnel into the two core overloads. ConfirmAsync reduces a two-button dialog to a bool.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.IO;
using Daltetia.Host.Infrastructure.Properties;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(DialogProvider))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public sealed class DialogProvider
    {
        /// <summary>
        /// Shows a title-only dialog with a single affirmative button.
        /// </summary>
        public async Task<MessageDialogResult> ShowMessageAsync(string title)
        {
            return await this.ShowMessageAsync(title, string.Empty, MessageDialogStyle.Affirmative);
        }

        public async Task<MessageDialogResult> ShowMessageAsync(string title, string message)
        {
            return await this.ShowMessageAsync(title, message, MessageDialogStyle.Affirmative);
        }

        /// <summary>
        /// Uses the window's own MetroDialogOptions; the overload below takes caller-supplied
        /// settings instead.
        /// </summary>
        public async Task<MessageDialogResult> ShowMessageAsync(string title, string message, MessageDialogStyle dialogStyle)
        {
            // Dispatcher.InvokeAsync with an async lambda yields an operation whose result is
            // itself a task. Task.Unwrap flattens it, so the await completes only when the dialog
            // closes and yields the chosen button rather than the inner task.
            var result = await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                // When the main window is missing or is not a MetroWindow, no dialog appears and
                // Negative is returned instead.
                var window = Application.Current.MainWindow as MetroWindow;
                if (window != null)
                {
                    var result2 = await window.ShowMessageAsync(title, message, dialogStyle, window.MetroDialogOptions);
                    return result2;
                }
                return MessageDialogResult.Negative;
            }).Task.Unwrap();
            return result;
        }

        public async Task<MessageDialogResult> ShowMessageAsync(string title, MessageDialogStyle dialogStyle)
        {
            return await this.ShowMessageAsync(title, string.Empty, dialogStyle);
        }

        public async Task<MessageDialogResult> ShowMessageAsync(string title, string message, MessageDialogStyle dialogStyle, MetroDialogSettings settings)
        {
            // Same dispatcher and unwrap pattern as the overload above; only the settings source
            // differs.
            var result = await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                var window = Application.Current.MainWindow as MetroWindow;
                if (window != null)
                {
                    var result2 = await window.ShowMessageAsync(title, message, dialogStyle, settings);
                    return result2;
                }

                return MessageDialogResult.Negative;
            }).Task.Unwrap();

            return result;
        }

        /// <summary>
        /// Title and message both come from the resource strings, with a single affirmative button.
        /// </summary>
        public async Task<MessageDialogResult> NotImplementedYetAsync()
        {
            return await ShowMessageAsync(
                Resource.NotImplementedTitle,
                Resource.UnderDevelopmentMsg,
                MessageDialogStyle.Affirmative);
        }

        /// <summary>
        /// Keeps the resource title but shows the caller's message.
        /// </summary>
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

        public async Task<bool> ConfirmAsync(
            string title,
            string message)
        {
            var result = await this.ShowMessageAsync(
                title,
                message,
                MessageDialogStyle.AffirmativeAndNegative);
            // Only Affirmative counts as confirmed; a missing main window yields
            // Negative, so it counts as declined.
            return result == MessageDialogResult.Affirmative;
        }
    }
}
