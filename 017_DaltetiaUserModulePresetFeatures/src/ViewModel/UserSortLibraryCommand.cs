/*
 * Toggles the name sort of a folder's items. GetCurrentSortOrder compares each adjacent pair of
 * SubItems with an unnegated NodeComparer to find the current order. Execute sorts the folder by
 * NodeComparer in the opposite direction, and a folder that is not in descending order is sorted
 * descending. NodeComparer places non-device folders first, then device folders, then presets,
 * each group by name; descending negates every result, so that order is fully reversed.
 */
using Daltetia.ModuleConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Daltetia.ModulePreset.Infrastructure;
using System.ComponentModel.Composition;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(ViewModel.UserSortLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class UserSortLibraryCommand : ICommand
    {
        /// <summary>
        /// Setting this raises nothing, and CanExecute is always true; Execute and
        /// GetCurrentSortOrder treat a null folder as a no-op or Unsorted.
        /// </summary>
        internal Folder TargetFolder { get; set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (null == this.TargetFolder)
                return;

            DevicePresetFolderSortTypeEnum currentOrder = this.GetCurrentSortOrder();
            // A folder already sorted descending is sorted ascending; any other folder is sorted descending.
            DevicePresetFolderSortTypeEnum targetOrder = currentOrder == DevicePresetFolderSortTypeEnum.NameDescending ? DevicePresetFolderSortTypeEnum.NameAscending : DevicePresetFolderSortTypeEnum.NameDescending;
            // Example: items A, B read as NameAscending, so they are sorted descending to B, A;
            // running Execute again reads NameDescending and sorts back to A, B.
            this.TargetFolder.Sort(new NodeComparer(targetOrder));
        }

        /// <summary>
        /// Reads the order from the current sequence. Every adjacent pair ascending or equal gives
        /// NameAscending, every pair descending or equal gives NameDescending, anything else gives
        /// Unsorted. Names B, A, A compare +1, 0, so this gives NameDescending. A first pair
        /// that compares equal makes any later unequal pair Unsorted, as does a folder of fewer
        /// than two items.
        /// </summary>
        internal DevicePresetFolderSortTypeEnum GetCurrentSortOrder()
        {
            if (null == this.TargetFolder)
                return DevicePresetFolderSortTypeEnum.Unsorted;

            // Each item is paired with its position, so the next step can look up its successor by
            // index.
            var subItems = this.TargetFolder.SubItems.Select((item, index) => new { item, index }).ToList();
            if (subItems.Count() < 2)
                return DevicePresetFolderSortTypeEnum.Unsorted;

            // Every item except the last is paired with the one after it, so n items give n minus
            // 1 comparisons.
            var comparePairs = subItems.Where(x => x.index < this.TargetFolder.SubItems.Count() - 1)
                                       .Select(x => new { x.item, nextItem = subItems[x.index + 1] });

            // Unsorted does not negate, so these are raw ascending comparisons.
            NodeComparer comparer = new NodeComparer(DevicePresetFolderSortTypeEnum.Unsorted);
            List<int> comparisons = comparePairs.Select(x => comparer.Compare(x.item, x.nextItem.item)).ToList();
            // At least two items were checked above, so there is at least one comparison and First
            // cannot throw.
            int firstComparison = comparisons.First();
            // Zero comparisons are accepted anywhere, but a nonzero one must equal the first;
            // first results 0, then 1, fail this.
            bool allTillTheEnd = comparisons.All(x => x == 0 || x == firstComparison);
            if (allTillTheEnd)
            {
                if (firstComparison > 0)
                    return DevicePresetFolderSortTypeEnum.NameDescending;
                else if (firstComparison < 0)
                    return DevicePresetFolderSortTypeEnum.NameAscending;
            }

            return DevicePresetFolderSortTypeEnum.Unsorted;
        }

        /// <summary>
        /// Orders folder items for Folder.Sort and for reading the current order; only
        /// NameDescending changes its results.
        /// </summary>
        private sealed class NodeComparer : IComparer<NodeBase>
        {
            private readonly DevicePresetFolderSortTypeEnum _devicePresetFolderSortTypeEnum;
            internal NodeComparer(DevicePresetFolderSortTypeEnum devicePresetFolderSortTypeEnum)
            {
                this._devicePresetFolderSortTypeEnum = devicePresetFolderSortTypeEnum;
            }
            public int Compare(NodeBase x, NodeBase y)
            {
                int result = CompareCore(x, y);
                // NameDescending negates the core result, which reverses every group and every
                // name order; Unsorted and NameAscending leave it as is.
                if (DevicePresetFolderSortTypeEnum.NameDescending == this._devicePresetFolderSortTypeEnum)
                    return -result;
                return result;
            }

            /// <summary>
            /// Ascending rules: a folder comes before a preset, a non-device folder before a device
            /// folder, and items of the same kind compare by name. Example: a non-device folder Z
            /// compared with device folder A gives minus 1, so Z sorts first despite its name.
            /// </summary>
            private static int CompareCore(NodeBase x, NodeBase y)
            {
                if (x is Folder folderX)
                {
                    if (y is Folder folderY)
                    {
                        if (folderX.IsDeviceFolder)
                        {
                            if (folderY.IsDeviceFolder)
                                return x.Name.CompareTo(y.Name);
                            return 1;
                        }
                        else if (folderY.IsDeviceFolder)
                        {
                            return -1;
                        }
                        else
                            return x.Name.CompareTo(y.Name);
                    }
                    else
                        return -1;
                }
                else if (x is DriveModulePresetInfo)
                {
                    if (y is Folder)
                        return 1;
                    // Two presets compare by name; a preset against a non-folder that is not a
                    // preset also compares by name.
                    return x.Name.CompareTo(y.Name);
                }

                // An x that is neither a Folder nor a DriveModulePresetInfo compares equal to
                // anything, though with such an x as y a preset still compares by name and a
                // folder returns minus 1.
                return 0;
            }
        }
    }
}
