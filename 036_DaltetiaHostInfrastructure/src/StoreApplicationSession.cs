/*
 * Saves the session when asked: it writes the quick-view choice into user settings and serialises
 * the in-memory file-dialog memos to XML. Each import gets a fresh instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime;
using Daltetia.Xml;
using Settings = Daltetia.Host.Infrastructure.Properties.Settings;

namespace Daltetia.Host.Infrastructure {
    [Export(typeof(StoreApplicationSession)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StoreApplicationSession {
        private ApplicationSession? _session;
        private readonly CommonFolders _folders;
        private readonly WindowFileDialogMemosProvider _dialogStates;

        [ImportingConstructor]
        internal StoreApplicationSession(CommonFolders folders, WindowFileDialogMemosProvider dialogStates, ApplicationSession session) {
            _session = session;
            _dialogStates = dialogStates;
            _folders = folders;
        }

        public void Execute() {
            // Only the quick-view choice is copied into settings before saving.
            Settings.Default.DriveModuleQuickView = _session.DriveModuleQuickView;
            Settings.Default.Save();
            SaveFileDialogMemos();
            // The session reference is dropped after saving, so a second Execute on the same
            // instance fails at the first line.
            _session = null;
        }

        /// <summary>
        /// Copies every dictionary entry into the serialisable list; any failure, such as an
        /// unwritable folder, is swallowed and nothing is reported.
        /// </summary>
        private void SaveFileDialogMemos() {
            try {
                WindowFileDialogMemos memos = new WindowFileDialogMemos();
                foreach(var item in _dialogStates) {
                    memos.DialogMemos.Add(new WindowFileDialogMemosItem() { Key = item.Key, Payload = item.Value });
                }
                XmlFile.Serialize(memos, _folders.FileDialogMemos.FullName);
            }
            catch(Exception) { }

        }
    }

}
