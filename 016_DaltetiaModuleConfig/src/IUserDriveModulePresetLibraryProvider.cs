using System;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    //Contract, and factory provide all neccessary WPF forage so that instead of having to reference an
    //object you want to place in it to a observablecollection you can first deal with collections context
    //as viewmodel and have something for the view to latch onto.

    public interface IUserDriveModulePresetLibraryProvider
    {
        //fetch RootFolder and Full tree. all folders (some which are device syncable, ot syncpoints for remote device configuration.
        //Folders that are links (companys that provide device configuration eg., driver.selectedfolder.add(deviceglobalbathmoduleconfiguretion underwhateverroot))
        //and inside them presets from various inputs.
        RootFolder FetchFolderTree();
        //fetch perrson attached Preset object
        IDriveModuleLibraryPreset FetchById(Int32 id);

    }
}
//there is RootFolder and means on some level that all folders can be links to configuration controls, outside suppliers and
//company owners can sync their ways to the app user
