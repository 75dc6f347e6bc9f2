/*
 * Asks the user, through a MahApps message dialog, whether a group's values stored on a device or
 * the values in the current session should win. ShellShown must be called once the shell exists,
 * and until then ResolveAsync waits for it or for cancellation. After that it polls until the
 * MetroWindow main window is loaded. A one-slot semaphore lets only one prompt run at a time. The
 * button pressed is mapped to a GroupValuesResolution, and one button turns the prompt off for
 * good in user settings.
 */
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.Host.Properties;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Daltetia.Host.Infrastructure;

namespace Daltetia.Host.Providers {
    internal sealed class GroupValuesConflictPrompt   {
        private readonly DialogProvider _dialogs;
        /// <summary>
        /// Completed once by ShellShown and never reset, so every later call passes straight
        /// through. Continuations run asynchronously so that ShellShown's caller does not run the
        /// waiting prompts inline.
        /// </summary>
        private readonly TaskCompletionSource<bool> _shellShown =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly SemaphoreSlim _oneAtATime = new SemaphoreSlim(1, 1);

        public GroupValuesConflictPrompt(DialogProvider dialogs) {
            _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        }

        public void ShellShown() => _shellShown.TrySetResult(true);

        public async Task<GroupValuesResolution> ResolveAsync(
                                 GroupValuesConflict conflict, CancellationToken cancellation) {
            cancellation.ThrowIfCancellationRequested();

            if (!Settings.Default.AskBeforeReplacingGroupSettings) return 
                GroupValuesResolution.KeepSessionValues;

            // Race "shell shown" against cancellation: if the
            // engine's session disconnects first, stop waiting and throw.
            var cancelled = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            using (cancellation.Register(() => cancelled.TrySetResult(true))) {
                await Task.WhenAny(_shellShown.Task, cancelled.Task)
                          .ConfigureAwait(false);
            }
            // Throws here when cancellation won the race; otherwise the shell has been shown.
            cancellation.ThrowIfCancellationRequested();

            await WaitForLoadedShellAsync(cancellation).ConfigureAwait(false);

            // At most one modal at a time.
            await _oneAtATime.WaitAsync(cancellation).ConfigureAwait(false);
            // The semaphore is acquired before this try, so Release in finally runs only for a
            // call that got the slot; a cancelled wait throws without releasing.
            try {
                cancellation.ThrowIfCancellationRequested();

                var settings = new MetroDialogSettings {
                    AffirmativeButtonText = Resources.GroupSettingsPromptUseDevice,
                    NegativeButtonText    = Resources.GroupSettingsPromptKeepSession,
                    FirstAuxiliaryButtonText = Resources.GroupSettingsPromptKeepAndDontAsk,
                    DefaultButtonFocus    = MessageDialogResult.Negative,  // safe default: keep session
                    CancellationToken     = cancellation
                };

                var title = String.Format(Resources.GroupSettingsPromptTitle, conflict.GroupNumber, conflict.GroupName, conflict.DeviceLabel);

                // Channel numbers are zero-based in the conflict and shown one-based; for example,
                // SourceChannel 0 shows as 1, and OtherChannels 2 and 5 show as "3, 6". Each
                // difference goes on its own line.
                var differences = String.Format(Resources.GroupSettingsPromptDifferences, conflict.SourceChannel + 1, conflict.DeviceLabel, conflict.GroupNumber) + String.Concat(
                    conflict.Differences
                        .Select(d => Environment.NewLine + String.Format(Resources.GroupSettingsPromptDifferenceLine, d)));
                if (conflict.OtherChannels.Count > 0)
                    differences += Environment.NewLine + Environment.NewLine
                                 + String.Format(Resources.GroupSettingsPromptOtherInputs, String.Join(", ", conflict.OtherChannels.Select(ch => ch + 1)), conflict.GroupNumber);

                // The no-values note is added only when the session holds no values for the group.
                var unset = conflict.SessionHasValues ? String.Empty :
                    (String.Format(Resources.GroupSettingsPromptSessionNoValues, conflict.GroupNumber) + Environment.NewLine);

                // Legacy groups, and offered channels that are already members, get the fixed
                // choice text; all others get the text that names the group number.
                var choice = (conflict.IsLegacyGroup || conflict.OfferedChannelsAreMembers)
                    ? Resources.GroupSettingsPromptChoiceLegacy
                    : String.Format(Resources.GroupSettingsPromptChoiceAuthoritative, conflict.GroupNumber);

                var message = differences + Environment.NewLine + Environment.NewLine
                            + unset + choice;
                
                var result = await _dialogs.ShowMessageAsync(
                        title, message,
                        MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings, cancellation)
                    .ConfigureAwait(false);

                cancellation.ThrowIfCancellationRequested();

                // Any result other than the affirmative and auxiliary buttons, including Negative,
                // keeps the session values.
                switch (result) {
                    case MessageDialogResult.Affirmative:
                        return GroupValuesResolution.UseDeviceValues;
                    case MessageDialogResult.FirstAuxiliary:
                        // Don't ask again.
                        await Application.Current.Dispatcher.InvokeAsync(() => {
                            Settings.Default.AskBeforeReplacingGroupSettings = false;
                            Settings.Default.Save();
                        });
                        return GroupValuesResolution.KeepSessionValues;
                    default:
                        return GroupValuesResolution.KeepSessionValues;
                }
            }
            finally {
                _oneAtATime.Release();
            }
        }

        // Poll the WPF Application.MainWindow on the dispatcher
        // until it is loaded.
        private static async Task WaitForLoadedShellAsync(
                                     CancellationToken cancellation) {
            while (true) {
                cancellation.ThrowIfCancellationRequested();
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher is null) return; // headless host → proceed
                // Checked on the dispatcher at Background priority. A main window that is not a
                // loaded MetroWindow counts as not loaded, so the loop retries every 100 ms until
                // cancellation.
                var loaded = await dispatcher.InvokeAsync(() =>
                    Application.Current?.MainWindow is MahApps.Metro.Controls.MetroWindow w
                    && w.IsLoaded, DispatcherPriority.Background);
                if (loaded) return;
                await Task.Delay(100, cancellation).ConfigureAwait(false);
            }
        }
    }
}
