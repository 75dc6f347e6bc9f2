/*
 * Creates save-file dialogs that open on a remembered folder and filter index for each dialog
 * name. A remembered folder that no longer exists on disk is replaced by a fallback directory. The
 * returned wrapper shows the dialog, passes the chosen path to the caller and reports a changed
 * folder or filter index through a callback. FetchDialogSetup returns the same remembered values
 * without building a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.Win32;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(SaveFileDialogFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SaveFileDialogFactoryProvider
    {
        /// <summary>
        /// Desktop, Documents and Favorites, shared by every dialog this instance creates.
        /// </summary>
        private readonly List<FileDialogCustomPlace> _defaultCustomPlaces;
        private readonly WindowFileDialogMemosProvider _memos;
        private readonly FallBackDirectoryProvider _fallBackFolder;

        [ImportingConstructor]
        internal SaveFileDialogFactoryProvider(WindowFileDialogMemosProvider memos)
        {
            _defaultCustomPlaces = new List<FileDialogCustomPlace>
            {
                FileDialogCustomPlaces.Desktop,
                FileDialogCustomPlaces.Documents,
                FileDialogCustomPlaces.Favorites
            };

            _memos = memos;
            _fallBackFolder = new FallBackDirectoryProvider();
        }

        public ISaveFileDialogSetup FetchDialogSetup(string dialogName)
        {
            // The memo is looked up by dialog name, with the personal folder passed alongside. A
            // stored folder that is missing on disk gives way to the fallback directory.
            var memo = _memos.Fetch(dialogName, 1, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            return new SaveFileDialogSetupResult
            {
                SelectedFolder = Directory.Exists(memo.SelectedFolder) ? new DirectoryInfo(memo.SelectedFolder) : _fallBackFolder.Directory,
                SelectedFileName = memo.SelectedFileName,
                SelectedFilterIndex = memo.SelectedFilterIndex
            };
        }

        public ISaveFileDialog Create(string dialogName, string title, string defaultFileName, string filter, SaveFileDelegate fileSelected)
        {
            var personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var settings = _memos.Fetch(dialogName, 1, personalFolder);

            // CheckFileExists false allows a new file name, CheckPathExists requires an existing
            // folder, and OverwritePrompt asks before an existing file is replaced.
            var dialog = new SaveFileDialog
            {
                Title = title,
                Filter = filter,
                FilterIndex = settings.SelectedFilterIndex,
                InitialDirectory = Directory.Exists(settings.SelectedFolder) ? settings.SelectedFolder : _fallBackFolder.Directory.FullName,
                CheckFileExists = false,
                CheckPathExists = true,
                OverwritePrompt = true,
                ValidateNames = true,
                FileName = defaultFileName,
                CustomPlaces = _defaultCustomPlaces
            };
            return new SaveSingleFile(dialog, fileSelected, (f, i) =>
            {
                var s = settings;
                s.SelectedFolder = f;
                s.SelectedFilterIndex = i;
            });
        }


        /// <summary>
        /// Captures a directory, file name and filter index.
        /// </summary>
        private sealed class SaveFileDialogSetupResult : ISaveFileDialogSetup
        {
            /// <summary>
            /// Settable only inside the assembly; FetchDialogSetup fills all three.
            /// </summary>
            public DirectoryInfo SelectedFolder { get; internal set; }
            public int SelectedFilterIndex { get; internal set; }
            public string SelectedFileName { get; internal set; }
        }

        /// <summary>
        /// Wraps one configured SaveFileDialog together with the file-selected callback and the
        /// settings-changed callback.
        /// </summary>
        private class SaveSingleFile : ISaveFileDialog
        {
            private readonly SaveFileDialog _dialog;
            private readonly SaveFileDelegate _selected;
            private readonly DialogSettingsChangedDelegate _settingsChanged;

            public SaveSingleFile(SaveFileDialog dialog, SaveFileDelegate fileSelected, DialogSettingsChangedDelegate settingsChanged)
            {
                _dialog = dialog;
                _selected = fileSelected;
                _settingsChanged = settingsChanged;
            }

            public void Show()
            {
                // Captured before showing so that changes made inside the dialog can be detected
                // afterwards.
                var filterIndex = _dialog.FilterIndex;
                var initDirectory = _dialog.InitialDirectory;

                // On cancel there is no chosen file to take a folder from. Only a changed filter
                // index is reported, paired with the original folder.
                if (_dialog.ShowDialog() != true)
                {
                    if (filterIndex != _dialog.FilterIndex)
                    {
                        _settingsChanged(initDirectory, _dialog.FilterIndex);
                    }
                    return;
                }

                // The caller's callback runs before any settings change is reported.
                _selected(_dialog.FileName);
                var directory = Path.GetDirectoryName(_dialog.FileName);
                // Folders are compared case-insensitively, so C:\Docs and c:\docs count as equal
                // and trigger no callback unless the filter index moved.
                if (filterIndex != _dialog.FilterIndex || !string.Equals(initDirectory, directory, StringComparison.InvariantCultureIgnoreCase))
                    _settingsChanged(directory, _dialog.FilterIndex);
            }
        }

        /// <summary>
        /// Same flow as SaveSingleFile, but for an open dialog that returns several files; the
        /// folder is taken from the first selected file.
        /// </summary>
        private class MultipleFile : IOpenFileDialog
        {
            private readonly OpenFileDialog _dialog;
            private readonly OpenFilesDelegate _selected;
            private DialogSettingsChangedDelegate _settingsChanged;

            public MultipleFile(OpenFileDialog dialog, OpenFilesDelegate fileSelected, DialogSettingsChangedDelegate settingsChanged)
            {
                _dialog = dialog;
                _selected = fileSelected;
                _settingsChanged = settingsChanged;
            }

            public void Show()
            {
                var filterIndex = _dialog.FilterIndex;
                var initDirectory = _dialog.InitialDirectory;

                // GetValueOrDefault treats a null dialog result the same as a cancel.
                if (!_dialog.ShowDialog().GetValueOrDefault())
                {
                    if (filterIndex != _dialog.FilterIndex)
                    {
                        _settingsChanged(initDirectory, _dialog.FilterIndex);
                    }
                    return;
                }

                // The file names are copied into a new list before being passed to the callback.
                var files = new List<string>(_dialog.FileNames);
                _selected(files);
                var directory = Path.GetDirectoryName(_dialog.FileNames[0]);
                if (filterIndex != _dialog.FilterIndex || !string.Equals(initDirectory, directory, StringComparison.InvariantCultureIgnoreCase))
                    _settingsChanged(directory, _dialog.FilterIndex);
            }
        }
    }
}
