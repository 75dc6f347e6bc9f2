using System.ComponentModel;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// signifies the type of an attachment that can be applied to a preset
    /// </summary>
    public enum PresetAttachmentType
    {
        /// <summary>
        /// A note taken a common set notes.  These notes typically contain standard paragraphs used across drivers
        /// </summary>
        [Description("A note taken a common set notes.  These notes typically contain standard paragraphs used across drivers")]
        SharedTextNote = 0,
        /// <summary>
        /// A note is specific to the preset.  It may include things like driver characteristics, key settings 
        /// </summary>
        [Description("A note is specific to the preset.  It may include things like driver characteristics, key settings")]
        TextNote = 1,
        /// <summary>
        /// a document shared across presets
        /// </summary>
        [Description("a document shared across presets")]
        SharedPdf = 2,
        /// <summary>
        /// a document specific to the preset
        /// </summary>
        [Description("a document specific to the preset")]
        Pdf = 3,
        /// <summary>
        /// an image specific to the preset
        /// </summary>
        [Description("an image specific to the preset")]
        Image = 4
    }
}
