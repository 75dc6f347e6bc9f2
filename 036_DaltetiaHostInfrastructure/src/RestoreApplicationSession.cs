/*
 * Restores the saved session when asked: it copies the quick-view choice from user settings into
 * the shared session, reloads file-dialog memos from the XML file, then clears the session's
 * changed flag. Each import gets a fresh instance.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Daltetia.Xml;
using Settings = Daltetia.Host.Infrastructure.Properties.Settings;

namespace Daltetia.Host.Infrastructure {
    [Export(typeof(RestoreApplicationSession)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class RestoreApplicationSession {
        private readonly CommonFolders _folders;
        private readonly WindowFileDialogMemosProvider _dialogStates;
        private readonly ApplicationSession _session;

        [ImportingConstructor]
        internal RestoreApplicationSession(CommonFolders folders, WindowFileDialogMemosProvider dialogStates, ApplicationSession session) {
            _session = session;
            _dialogStates = dialogStates;
            _folders = folders;
        }

        public void Execute() {
            // The saved setting is copied into the session before the settings file is written
            // back.
            _session.DriveModuleQuickView = Settings.Default.DriveModuleQuickView;
            Settings.Default.Save();
            RestoreFileDialogs();
            // Clears the changed flag last, so values set by the restore itself do not count as
            // user changes.
            _session.Unalter();
        }

        private void TryDelete(FileInfo file) {
            try {
                file.Delete();
            }
            catch(Exception) { }
        }

        private bool TryGetMemos(out WindowFileDialogMemos memos) {
            try {
                // Any failure to read or parse the file counts as corrupt.
                memos = XmlFile.Deserialize<WindowFileDialogMemos>(_folders.FileDialogMemos.FullName);
                return true;
            }
            catch(Exception) {
                // A corrupt memo file is deleted, with delete errors swallowed, so the next start
                // begins clean.
                TryDelete(_folders.FileDialogMemos);
                memos = null;
                return false;
            }
        }

        public void RestoreFileDialogs() {
            WindowFileDialogMemos memos;
            // The short-circuit skips the read when the file is absent.
            if(_folders.FileDialogMemos.Exists && TryGetMemos(out memos)) {
                foreach(var item in memos.DialogMemos) {
                    try {
                        // Memos whose folder no longer exists are dropped, and a key already in
                        // the provider keeps its in-memory value.
                        if(Directory.Exists(item.Payload.SelectedFolder)) {
                            if(!_dialogStates.ContainsKey(item.Key)) {
                                _dialogStates.Add(item.Key, item.Payload);
                            }

                        }
                    }
                    catch(Exception) { }
                }
            }
        }
    }


}
