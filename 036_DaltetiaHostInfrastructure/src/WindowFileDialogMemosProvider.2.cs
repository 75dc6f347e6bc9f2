/*
 * Shared map from a dialog key to its memo; Fetch returns the stored memo or creates one,
 * replacing a folder that does not exist with the user's Personal folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.Host.Infrastructure
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class WindowFileDialogMemosProvider : Dictionary<string, DialogMemo>
    {
        public DialogMemo Fetch(string key, int initialFilterIndex, string initialDirectory)
        {
            
            if (!ContainsKey(key))
            {
                if (!Directory.Exists(initialDirectory))
                    initialDirectory = Directory.Exists(initialDirectory)
                        ? initialDirectory
                        : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                var memo = new DialogMemo
                {
                    SelectedFilterIndex = initialFilterIndex,
                    SelectedFolder = initialDirectory
                };

                // New memos are stored immediately, so later calls with the same key return this
                // instance and ignore new initial values.
                Add(key, memo);

                return memo;
            }

            var persisted = this[key];

            // The stored instance itself is repaired and returned, so a caller's changes to it are
            // what StoreApplicationSession later saves.
            persisted.SelectedFolder = Directory.Exists(persisted.SelectedFolder)
                ? persisted.SelectedFolder
                : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            return persisted;
        }
    }
}
