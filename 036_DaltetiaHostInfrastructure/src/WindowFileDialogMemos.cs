/*
 * Defines the serialisable shapes for saved file-dialog state: a list of keyed memos, each holding
 * a folder, filter index and file name.
 */
using System.Collections.ObjectModel;

namespace Daltetia.Host.Infrastructure {
    [System.Serializable]
    public sealed class WindowFileDialogMemosItem {
        public string Key { get; set; }
        public DialogMemo Payload { get; set; }
    }

    [System.Serializable]
    public sealed class WindowFileDialogMemos {
        /// <summary>
        /// The list starts empty, so entries can be added to a new instance without a null check.
        /// </summary>
        public WindowFileDialogMemos() {
            DialogMemos = new Collection<WindowFileDialogMemosItem>();
        }
        public Collection<WindowFileDialogMemosItem> DialogMemos { get; set; }
    }

    [System.Serializable]
    public sealed class DialogMemo {
        public string SelectedFolder { get; set; }
        public int SelectedFilterIndex { get; set; }
        public string SelectedFileName { get; set; }
    }
}
