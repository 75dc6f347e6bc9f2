using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// info about a provisional attachment as provided by the provisionalattachmentrecoveryprovider
    /// </summary>
    public interface IProvisionalPresetAttachmentInfo
    {
        /// <summary>
        /// position in presetattachemntlist
        /// </summary>
        Int32 Position { get; set; }
        /// <summary>
        /// signifies if its a note pdf or image
        /// </summary>
        PresetAttachmentType PresetType { get; }
        /// <summary>
        /// signifies that the position or title has chanegd since loading the backing attachment object
        /// </summary>
        Boolean IsAltered { get; }
        /// <summary>
        /// user displayed title
        /// </summary>
        String Title { get; set; }
    }
}
