/*
 * Serializable shapes of the memo XML file: a list of key and payload items, each payload holding
 * a dialog's folder, filter index and optional file name.
 */
using System.Collections.ObjectModel;

namespace Daltetia.Host.Infrastructure
{
    [System.Serializable]
    public sealed class WindowFileDialogMemosItem
    {
        public string Key { get; set; }
        /// <summary>
        /// The initializer stores null; the ! only silences nullable warnings, so Payload and
        /// SelectedFolder can still be null at runtime.
        /// </summary>
        public DialogMemo Payload { get; set; } = null!;
    }


    [System.Serializable]
    public sealed class WindowFileDialogMemos
    {
        public WindowFileDialogMemos()
        {
            DialogMemos = new Collection<WindowFileDialogMemosItem>();
        }

        public Collection<WindowFileDialogMemosItem> DialogMemos { get; set; }
    }

    [System.Serializable]
    public sealed class DialogMemo
    {
        public string SelectedFolder { get; set; } = null!;

        public int SelectedFilterIndex { get; set; }

        public string? SelectedFileName { get; set; }
    }
}
