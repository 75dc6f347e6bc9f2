/*
 * Drag data for a library preset with its name, channel count, slot and source item. The preset
 * itself is fetched through a delegate on first access and then cached. A folder object groups
 * such items under a folder name.
 */
using System;
using System.Collections.Generic;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure
{
    public sealed class PresetDragDropDataObject
    {
        public object SourceItem { get; }
        public string Name { get; }
        public int ChannelCount { get; }
        public int SlotNumber { get; }

        public IDriveModuleLibraryPreset Preset
        {
            get
            {
                // The delegate runs on the first read. If it returns null, nothing is cached and
                // the next read calls it again.
                if (_preset == null) _preset = _fetchPreset();
                return _preset;
            }
        }

        public PresetDragDropDataObject(object sourceItem, Func<IDriveModuleLibraryPreset> fetchPreset,
            string name, int channelCount, int slotNumber)
        {
            SlotNumber = slotNumber;
            _fetchPreset = fetchPreset;
            SourceItem = sourceItem;
            Name = name;
            ChannelCount = channelCount;
        }

        private Func<IDriveModuleLibraryPreset> _fetchPreset;
        private IDriveModuleLibraryPreset _preset;
    }

    public sealed class PresetDragDropDeviceFolderDataObject
    {
        public PresetDragDropDeviceFolderDataObject(List<PresetDragDropDataObject> obj, string folderName)
        {
            // The list is stored as given, so later changes to it show through the enumerable.
            presetDragDropDataObjects = obj;
            FolderName = folderName;
        }
        public string FolderName { get; }
        public IEnumerable<PresetDragDropDataObject> presetDragDropDataObjects { get; }
    }
}
