/*
 * Applies combinable attribute amendments to a named preset library file.
 */
using System;

namespace Daltetia.ModuleConfig
{
    [Flags]
    public enum PresetLibraryAttributeAmendments
    {
        /// <summary>
        /// Powers of two combine, so Rename | CreatedOn is 5.
        /// </summary>
        None = 0,
        Rename = 1,
        AssignNewLibraryId = 2,
        CreatedOn = 4,
    }

    public interface IPresetLibraryAttributesProvider
    {
        void Apply(string filename, PresetLibraryAttributeAmendments amendments);
    }
}
