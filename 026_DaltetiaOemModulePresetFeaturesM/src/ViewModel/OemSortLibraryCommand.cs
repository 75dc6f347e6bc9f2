/*
 * Toggles the name sort of a folder's children between ascending and descending.
 * GetCurrentSortOrder decides whether the children are already in order by comparing each adjacent
 * pair with an unnegated NodeComparer. Execute then sorts in the opposite direction. Any order
 * other than descending, unsorted included, becomes descending. NodeComparer puts non-device
 * folders first, then device folders, then presets, and orders items by name within each group.
 */
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(OemSortLibraryCommand)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OemSortLibraryCommand : ICommand
    {
        /// <summary>
        /// Set by the caller; Execute does nothing while it is null.
        /// </summary>
        internal Folder TargetFolder { get; set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            if (TargetFolder == null)
            {
                return;
            }

            var orderUsed = GetCurrentSortOrder();
            // Example: Descending becomes Ascending, while both Ascending and Unsorted become
            // Descending, so the first press on an unordered folder sorts it Z to A.
            var sortTypeToUse = orderUsed == DevicePresetFolderSortTypeEnum.NameDescending ? DevicePresetFolderSortTypeEnum.NameAscending : DevicePresetFolderSortTypeEnum.NameDescending;

            TargetFolder.Sort(new NodeComparer(sortTypeToUse));
        }

        internal DevicePresetFolderSortTypeEnum GetCurrentSortOrder()
        {
            if (TargetFolder == null)
            {
                return DevicePresetFolderSortTypeEnum.Unsorted;
            }

            // check if there are at least 2 values in the list
            var subItems = TargetFolder.SubItems.Select((item, index) => new { item, index }).ToList();
            // With fewer than two items no direction can be detected.
            if (subItems.Count() < 2)
            {
                return DevicePresetFolderSortTypeEnum.Unsorted;
            }

            // Pairs every item except the last with its successor, so n items give n-1
            // comparisons.
            var sortableList = subItems.Where(x => x.index < TargetFolder.SubItems.Count() - 1).Select(x => new { item = x.item, nextItem = subItems[x.index + 1] });

            // The Unsorted mode returns CompareCore's raw sign, which lets an ascending list be
            // recognised by negative results.
            NodeComparer comparer = new(DevicePresetFolderSortTypeEnum.Unsorted);

            var items_to_check = sortableList.Select(x => comparer.Compare(x.item, x.nextItem.item)).ToList();

            // Safe because at least two items guarantee at least one pair.
            var firstComparison = items_to_check.First();

            // Equal neighbours (0) are tolerated, but every other result must equal the first one.
            // Example: names A, B, C give -1, -1, which is ascending. Names A, A, B give 0 then
            // -1; the first result is 0, so the -1 fails the check and the list reports Unsorted.
            var all_match = items_to_check.All(x => x == 0 || x == firstComparison);

            if (all_match)
            {
                if (firstComparison > 0)
                {
                    return DevicePresetFolderSortTypeEnum.NameDescending;
                }
                else if (firstComparison < 0)
                {
                    return DevicePresetFolderSortTypeEnum.NameAscending;
                }
            }

            return DevicePresetFolderSortTypeEnum.Unsorted;
        }

        private class NodeComparer(DevicePresetFolderSortTypeEnum devicePresetFolderSortTypeEnum) : IComparer<NodeBase>
        {
            private readonly DevicePresetFolderSortTypeEnum _devicePresetFolderSortTypeEnum = devicePresetFolderSortTypeEnum;

            public int Compare(NodeBase x, NodeBase y)
            {
                var core_compare_result = CompareCore(x, y);
                // Only NameDescending negates the result; NameAscending and Unsorted both return
                // the core order unchanged.
                if (_devicePresetFolderSortTypeEnum == DevicePresetFolderSortTypeEnum.NameDescending)
                {
                    return -core_compare_result;
                }

                return core_compare_result;
            }

            /// <summary>
            /// Example: a non-device folder against a device folder gives -1, a device folder
            /// against a preset gives -1, and a preset against any folder gives 1.
            /// </summary>
            private static int CompareCore(NodeBase x, NodeBase y)
            {
                if (x is Folder xFolder)
                {
                    if (y is Folder yFolder)
                    {
                        if (xFolder.IsDeviceFolder)
                        {
                            if (yFolder.IsDeviceFolder)
                            {
                                return x.Name.CompareTo(y.Name);
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (yFolder.IsDeviceFolder)
                            {
                                return -1;
                            }
                            else
                            {
                                return x.Name.CompareTo(y.Name);
                            }
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if (x is DriveModulePresetInfo)
                {
                    if (y is Folder)
                    {
                        return 1;
                    }
                    else
                    {
                        // Any non-folder y reaches this name comparison when x is a preset.
                        return x.Name.CompareTo(y.Name);
                    }
                }
                else
                {
                    // When x is neither a folder nor a preset it compares equal to anything, while
                    // the reverse comparison may not, so the order is not symmetric for such
                    // nodes.
                    return 0;
                }
            }
        }
    }
}
