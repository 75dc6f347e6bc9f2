/*
 * Deletes one preset from its parent after the user confirms, then disposes of it. The Target
 * setter hooks Ready/NotReady on the preset's root provider and drops them when the library
 * changes or the target is cleared. Readiness changes re-raise CanExecuteChanged so that
 * CanExecute follows IsReady. Dispose removes the handlers from the connection held at that time.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Resources = Daltetia.OemModulePreset.Features.Module.Properties.Resources;
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(DeletePresetCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeletePresetCommand : ICommand, IDisposable
    {
        private readonly DialogProvider _dialogProvider;

        /// <summary>
        /// This follows Target: it is null without one, and otherwise it is the preset's root
        /// provider with one handler pair attached.
        /// </summary>
        IDriveModulePresetLibraryConnection _presetLibConnection;
        private bool _isDisposed;

        [ImportingConstructor]
        public DeletePresetCommand(DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameter is ignored. The command is enabled only with a target whose library
        /// connection reports ready.
        /// </summary>
        public bool CanExecute(object parameter) => (_presetLibConnection != null) && (_presetLibConnection.IsReady);


        PresetInfoViewModel _target;
        public PresetInfoViewModel Target
        {
            get { return _target; }
            set
            {
                _target = value;

                // Unhook the previous connection when the target is cleared or the preset belongs
                // to a different library. The check below then hooks the new one once.
                if (_presetLibConnection != null && (_target == null || _presetLibConnection != _target.Subject.Root.Provider))
                {
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                // The field is null or already matches after the block above, so this adds
                // handlers only to a newly adopted connection.
                if (_target != null && _presetLibConnection != _target.Subject.Root.Provider)
                {
                    _presetLibConnection = _target.Subject.Root.Provider;
                    _presetLibConnection.Ready += LibraryReadyChanged;
                    _presetLibConnection.NotReady += LibraryReadyChanged;
                }

                // Listeners are told on each assignment because the target changed even when the
                // library stayed the same.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LibraryReadyChanged(object sender, EventArgs e)
        {
            // CanExecute reads IsReady at query time, so readiness events only need to prompt a
            // requery.
            SafeGuiInvoker.TryInvoke(() => MulticastEventer.CallAllAndCatch(CanExecuteChanged, this));
        }

        public async void Execute(object parameter)
        {
            // Target is used without a null check, so it must be set before Execute runs.
            var res = await _dialogProvider.ShowMessageAsync(
                string.Format(Resources.DeletePresetMessageTitle, Target.Name),
                Resources.CannotBeUndoneDialogMsg,
                MessageDialogStyle.AffirmativeAndNegative);

            // Only an explicit Affirmative result continues to the deletion. Every other dialog
            // result stops here.
            if (res != MessageDialogResult.Affirmative)
                return;

            // The preset is detached from its parent before it is disposed of, so the parent no
            // longer holds a disposed item.
            Target.Subject.Parent.Remove(Target.Subject);
            Target.Subject.DisposeOf();
        }

        private void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing. Handlers are removed only on the
            // first call.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_presetLibConnection != null)
                    {
                        _presetLibConnection.Ready -= LibraryReadyChanged;
                        _presetLibConnection.NotReady -= LibraryReadyChanged;
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
