/*
 * Reloads the previous session: the drive module quick view from application settings into the
 * shared ApplicationSession, and remembered file dialog folders from the memo XML into the shared
 * WindowFileDialogMemosProvider. StoreApplicationSession writes the same data; NonShared creation
 * gives each importer a fresh instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using static Daltetia.Xml.XmlFile;

namespace Daltetia.Host.Infrastructure
{
    [Export(typeof (RestoreApplicationSession))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class RestoreApplicationSession
    {
        private readonly CommonFolders _folders;

        private readonly WindowFileDialogMemosProvider _dialogStates;

        private readonly ApplicationSession _session;

        [ImportingConstructor]
        internal RestoreApplicationSession(CommonFolders folders, WindowFileDialogMemosProvider dialogStates, ApplicationSession session)
        {
            _session = session;

            _dialogStates = dialogStates;

            _folders = folders;
        }

        public void Execute()
        {
            _session.DriveModuleQuickView = Properties.Settings.Default.DriveModuleQuickView;

            Properties.Settings.Default.Save();

            RestoreFileDialogs();

            // Unalter comes last because the assignment above marks the session as altered, so the
            // session starts with its flag cleared.
            _session.Unalter();
        }

        private void TryDelete(FileInfo file)
        {
            try
            {
                file.Delete();
            }
            catch (Exception)
            {
            }
        }

        private bool TryGetMemos(out WindowFileDialogMemos memos)
        {
            try
            {
                memos = Deserialize<WindowFileDialogMemos>(_folders.FileDialogMemos.FullName);

                return true;
            }
            catch (Exception)
            {
                // A memo file that fails to deserialize is deleted, so the next start begins
                // without it instead of failing again.
                TryDelete(_folders.FileDialogMemos);

                memos = null;

                return false;
            }
        }

        public void RestoreFileDialogs()
        {
            if (!_folders.FileDialogMemos.Exists || !TryGetMemos(out var memos)) 
                return;

            foreach (var item in memos.DialogMemos)
            {
                try
                {
                    // Entries whose folder no longer exists are dropped, and keys already present
                    // in the provider keep their current memo.
                    if (!Directory.Exists(item.Payload.SelectedFolder)) 
                        continue;

                    if (!_dialogStates.ContainsKey(item.Key))
                        _dialogStates.Add(item.Key, item.Payload);
                }
                catch (Exception)
                {
                    // A failure on one entry, such as a null payload, asserts in debug builds and
                    // otherwise skips only that entry.
                    Debug.Assert(false);
                }
            }
        }
    }
}
