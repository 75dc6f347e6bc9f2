/*
 * Carries the folder that lost items and the removed items for RootFolder's SubItemsRemoved event.
 * SubItems keeps the sequence that was passed in.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig;

public sealed class SubItemsChangedEventArgs : EventArgs
{
    public Folder Folder { get; }
    public IEnumerable<NodeBase> SubItems { get; }

    internal SubItemsChangedEventArgs(Folder folder, IEnumerable<NodeBase> subItems)
    {
        Folder = folder;
        SubItems = subItems;
    }
}
