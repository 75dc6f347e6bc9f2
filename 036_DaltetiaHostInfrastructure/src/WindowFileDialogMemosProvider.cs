/*
 * Caches file-dialog state by key for the whole application and hands out memos with a folder that
 * exists at fetch time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.Host.Infrastructure {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class WindowFileDialogMemosProvider : Dictionary<string, DialogMemo> {
        public DialogMemo Fetch(string key, int initialFilterIndex, string initialDirectory) {
            DialogMemo memo;
            if(!ContainsKey(key)) {
                // A first fetch uses the given folder only if it exists, otherwise the user's
                // Personal folder, and stores the new memo under the key.
                var init = Directory.Exists(initialDirectory) ? initialDirectory : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                memo = new DialogMemo() {
                    SelectedFilterIndex = initialFilterIndex,
                    SelectedFolder = init
                };
                Add(key, memo);
                return memo;
            }
            memo = this[key];
            // A stored folder that has since vanished is replaced in the cached memo itself, so
            // the change persists for later fetches.
            memo.SelectedFolder = Directory.Exists(memo.SelectedFolder) ? memo.SelectedFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return memo;
        }
    }
}
