/*
 * Prepares save dialogs that start from the folder and filter index remembered for a dialog name,
 * and reports changes back to that remembered state. FetchDialogSetup and Create both read the
 * settings object from the memo provider, substituting the first existing fallback folder when the
 * stored folder is gone. Create wraps a configured SaveFileDialog in SaveSingleFile. Its Show
 * calls back with the new folder and filter index only when either differs from what the dialog
 * opened with.
 */
namespace Daltetia.Host.Infrastructure.Providers {


    using Microsoft.Win32;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;

    [Export(typeof(InLineSaveFileDialogFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class InLineSaveFileDialogFactoryProvider {

        private readonly List<FileDialogCustomPlace> _defaultCustomPlaces;
        private readonly WindowFileDialogMemosProvider _memos;
        private readonly FallBackDirectoryProvider _fallBackFolder;
        
        [ImportingConstructor]
        internal InLineSaveFileDialogFactoryProvider(WindowFileDialogMemosProvider memos) {

            this._defaultCustomPlaces =
                    new List<FileDialogCustomPlace> {
                        FileDialogCustomPlaces.Desktop,
                        FileDialogCustomPlaces.Documents,
                        FileDialogCustomPlaces.Favorites
                };

            this._memos = memos;

            // Uses the default candidate list, so Directory throws only if none of those folders
            // exists.
            this._fallBackFolder = new FallBackDirectoryProvider();
        }

        public ISaveFileDialogSetup FetchDialogSetup(String dialogName) {

            // The settings also carry a file name, but only FetchDialogSetup passes it on; Create
            // takes the file name from its argument.
            var settings = _memos.Fetch(
                dialogName,
                1,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal));


            return new SaveFileDialogSetupResult {
                SelectedFolder = Directory.Exists(settings.SelectedFolder) ?
                            new DirectoryInfo(settings.SelectedFolder) : _fallBackFolder.Directory,
                SelectedFileName = settings.SelectedFileName,
                SelectedFilterIndex = settings.SelectedFilterIndex
            };
        }

        public IInLineSaveFileDialog Create(String dialogName, String title, String defaultFileName, String filter) {

            var settings =
                this._memos
                    .Fetch(
                        dialogName,
                        1,
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            var sfd = new SaveFileDialog{
                    Title = title,
                    Filter = filter,
                    FilterIndex = settings.SelectedFilterIndex,
                    InitialDirectory = Directory.Exists(settings.SelectedFolder) ? 
                                settings.SelectedFolder : this._fallBackFolder.Directory.FullName,
                    CheckFileExists = false,
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    ValidateNames = true,
                    FileName = defaultFileName,
                    CustomPlaces = this._defaultCustomPlaces
                };

            // The callback mutates the settings instance captured from the Fetch above rather than
            // fetching again.
            return
                new SaveSingleFile(sfd, (f, i) => {

                    var dbdm = settings;

                    dbdm.SelectedFolder = f;
                    dbdm.SelectedFilterIndex = i;
                });
        }

        private sealed class SaveFileDialogSetupResult : ISaveFileDialogSetup {

            public DirectoryInfo SelectedFolder { get; internal set; }
            public Int32 SelectedFilterIndex { get; internal set; }
            public String SelectedFileName { get; internal set; }
        }

        private class SaveSingleFile : IInLineSaveFileDialog {

            private readonly SaveFileDialog _dialog;

            private readonly DialogSettingsChangedDelegate _settingsChanged;

            public SaveSingleFile(SaveFileDialog dialog, DialogSettingsChangedDelegate settingsChanged) {
                
                this._dialog = dialog;
                this._settingsChanged = settingsChanged;
                
            }

            public string FilePath { get; private set; }

            public bool Show() {

                // The starting filter index and folder are captured before the dialog opens, so
                // the comparisons below can detect what the user changed. InitialDirectory itself
                // is never updated, so every Show compares against the folder set at creation.
                var index = _dialog.FilterIndex;
                var folder = _dialog.InitialDirectory;

                if (!_dialog.ShowDialog().GetValueOrDefault()) {

                    if(index != _dialog.FilterIndex){
                        //although user did not make a selection, but at least the selected filter did change
                           _settingsChanged.Invoke(folder, _dialog.FilterIndex);
                    }
                    // On cancel, FilePath is empty rather than null.
                    FilePath = string.Empty;
                    return false;
                }

                FilePath = _dialog.FileName;

                var dn = Path.GetDirectoryName(_dialog.FileName);

                // The folder comparison ignores case. Opening at C:\Docs and saving to
                // c:\docs\a.lpr with the same filter reports nothing, while saving to D:\Out\a.lpr
                // reports D:\Out with the current index.
                var cf = index != _dialog.FilterIndex || !String.Equals(folder, dn, StringComparison.InvariantCultureIgnoreCase);

                if (cf)
                    _settingsChanged.Invoke(dn, _dialog.FilterIndex);

                return true;
            }
        }
        
    }
}
