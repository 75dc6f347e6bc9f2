/*
 * Creates open-file dialogs for single or multiple selection. Each dialog starts from the folder
 * and filter index remembered under a dialog name, falling back to the first existing default
 * folder when the stored one is gone. Each Create overload wraps a configured OpenFileDialog in a
 * small class. Its Show hands the chosen path or paths to the caller's delegate, then reports the
 * new folder and filter index when either changed. The delegate type passed in picks the overload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.Win32;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(OpenFileDialogFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class OpenFileDialogFactoryProvider
    {
        private readonly List<FileDialogCustomPlace> _defaultCustomPlaces;
        private readonly WindowFileDialogMemosProvider _memos;
        /// <summary>
        /// Built with the default candidate folders; its Directory getter throws
        /// InvalidOperationException if none of them exists.
        /// </summary>
        private readonly FallBackDirectoryProvider _fallBack;

        [ImportingConstructor]
        internal OpenFileDialogFactoryProvider(WindowFileDialogMemosProvider memos) {

            this._defaultCustomPlaces =
                new List<FileDialogCustomPlace> {
                    FileDialogCustomPlaces.Desktop,
                    FileDialogCustomPlaces.Documents,
                    FileDialogCustomPlaces.Favorites
                };

            this._memos = memos;

            this._fallBack = new FallBackDirectoryProvider();
        }

        /// <summary>
        /// Single selection; the dialog requires the chosen file to exist before it returns OK.
        /// </summary>
        public IOpenFileDialog Create(String dialogName, String title, String filter, OpenFileDelegate fileSelected) {

            var settings = _memos.Fetch(dialogName, 1, Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            var ofd = new OpenFileDialog{
                    Title = title,
                    Filter = filter,
                    FilterIndex = settings.SelectedFilterIndex,
                    InitialDirectory = Directory.Exists(settings.SelectedFolder) ?
                            settings.SelectedFolder : _fallBack.Directory.FullName,
                    Multiselect = false,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ValidateNames = true,
                    CustomPlaces = this._defaultCustomPlaces
                };

            // The callback mutates the settings instance captured from Fetch rather than fetching
            // it again.
            return new SingleFile(ofd, fileSelected, (f, i) => {

                var dbdm = settings;

                dbdm.SelectedFolder = f;
                dbdm.SelectedFilterIndex = i;
            });
        }

        /// <summary>
        /// Multiple selection; otherwise configured the same way as the single-file overload.
        /// </summary>
        public IOpenFileDialog Create(String dialogName, String title, String filter, OpenFilesDelegate filesSelected) {

            var settings =
                this._memos
                    .Fetch(
                        dialogName,
                        1,
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            var ofd = new OpenFileDialog{
                    Title = title,
                    Filter = filter,
                    FilterIndex = settings.SelectedFilterIndex,
                    InitialDirectory = Directory.Exists(settings.SelectedFolder) ?
                                settings.SelectedFolder : this._fallBack.Directory.FullName,

                    Multiselect = true,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ValidateNames = true,
                    CustomPlaces = this._defaultCustomPlaces
                };

            return new MultipleFile(ofd, filesSelected, (f, i) => {
                settings.SelectedFolder = f;
                settings.SelectedFilterIndex = i;
            });
        }

        private class SingleFile : IOpenFileDialog {

            private readonly OpenFileDialog _dialog;

            private readonly OpenFileDelegate _selected;

            private readonly DialogSettingsChangedDelegate _settingsChanged;

            public SingleFile(OpenFileDialog dialog, OpenFileDelegate fileSelected, DialogSettingsChangedDelegate settingsChanged) {

                this._dialog = dialog;
                this._selected = fileSelected;
                this._settingsChanged = settingsChanged;
            }

            public void Show() {

                // Filter index and folder are captured before the dialog opens. Since
                // InitialDirectory is never reassigned, a second Show still compares against the
                // folder set at creation.
                var index = _dialog.FilterIndex;
                var folder = _dialog.InitialDirectory;

                // On cancel the selection delegate is not called, but a changed filter is still
                // reported together with the unchanged starting folder.
                if (!_dialog.ShowDialog().GetValueOrDefault()) {

                    if (index != _dialog.FilterIndex) {
                        //although user did not make a selection, but at least the selected filter did change
                        _settingsChanged.Invoke(folder, _dialog.FilterIndex);
                    }
                    return;
                }

                // The selection delegate runs before the settings callback, so if it throws, the
                // new folder and filter index are not reported.
                _selected.Invoke(_dialog.FileName);

                var dn = Path.GetDirectoryName(_dialog.FileName);

                // The comparison ignores case. Starting at C:\Data and picking C:\DATA\x.lpr with
                // the filter index unchanged at 2 reports nothing; picking D:\x.lpr reports D:\
                // and 2.
                var cf = index != _dialog.FilterIndex || !String.Equals(folder, dn, StringComparison.InvariantCultureIgnoreCase);

                if (cf)
                    _settingsChanged.Invoke(dn, _dialog.FilterIndex);
            }
        }

        private class MultipleFile : IOpenFileDialog {

            private readonly OpenFileDialog _dialog;

            private readonly OpenFilesDelegate _selected;

            private readonly DialogSettingsChangedDelegate _settingsChanged;

            public MultipleFile(OpenFileDialog dialog, OpenFilesDelegate fileSelected, DialogSettingsChangedDelegate settingsChanged) {

                this._dialog = dialog;
                this._selected = fileSelected;
                this._settingsChanged = settingsChanged;
            }

            public void Show() {

                var index = this._dialog.FilterIndex;
                var folder = this._dialog.InitialDirectory;

                if (!_dialog.ShowDialog().GetValueOrDefault()) {

                    if (index != _dialog.FilterIndex) {
                        //although user did not make a selection, but at least the selected filter did change
                        _settingsChanged.Invoke(folder, _dialog.FilterIndex);
                    }

                    return;
                }

                // The caller gets its own list copied from FileNames.
                var list = new List<String>(_dialog.FileNames);

                this._selected.Invoke(list);


                // The remembered folder comes from the first selected file. After OK, FileNames
                // holds at least one entry, so index 0 is present.
                var first = _dialog.FileNames[0];
                var dn = Path.GetDirectoryName(first);

                var cf = index != _dialog.FilterIndex || !String.Equals(folder, dn, StringComparison.InvariantCultureIgnoreCase);

                if (cf)
                    _settingsChanged.Invoke(dn, _dialog.FilterIndex);
            }

        }
    }

}
