/*
 * Saves the session, mirroring RestoreApplicationSession: the drive module quick view goes into
 * application settings and the dialog memos into the memo XML file; the display choice is not
 * persisted.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using static Daltetia.Xml.XmlFile;

namespace Daltetia.Host.Infrastructure
{
    [Export(typeof (StoreApplicationSession))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StoreApplicationSession
    {
        private ApplicationSession _session;

        private readonly CommonFolders _folders;

        private readonly WindowFileDialogMemosProvider _dialogStates;

        [ImportingConstructor]
        internal StoreApplicationSession(CommonFolders folders, WindowFileDialogMemosProvider dialogStates, ApplicationSession session)
        {
            _session = session;

            _dialogStates = dialogStates;

            _folders = folders;
        }

        public void Execute()
        {
            Properties.Settings.Default.DriveModuleQuickView = _session.DriveModuleQuickView;
	
            Properties.Settings.Default.Save();
            
            SaveFileDialogMemos();

            // The session reference is cleared afterwards, so each instance runs Execute once;
            // NonShared creation gives each importer its own instance.
            _session = null;
        }

        private void SaveFileDialogMemos()
        {
            try
            {
                var dialogMemos = new WindowFileDialogMemos();

                // Dictionary entries are copied into a list of key and payload items, the shape
                // the memo file uses.
                foreach (var state in _dialogStates)
                {
                     dialogMemos.DialogMemos.Add(new WindowFileDialogMemosItem
                    {
                        Key = state.Key,
                        Payload = state.Value
                    });
                }

                Serialize(dialogMemos, _folders.FileDialogMemos.FullName);
            }
            catch (Exception)
            {
                // A failed save asserts in debug builds and is otherwise ignored, so Execute still
                // returns normally.
                Debug.Assert(false);
            }
        }
    }
}
