/*
 * Applies a set of amendments, chosen by combinable flags, to a library file; None applies no
 * amendment.
 */
using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Each member is a distinct bit, so amendments combine with a bitwise OR; for example, Rename
    /// | CreatedOn is 0b0101.
    /// </summary>
    [Flags]
    public enum PresetLibraryAttributeAmendments { None = 0, Rename = 0b0001, AssignNewLibraryId = 0b0010, CreatedOn = 0b0100 }

    public interface IPresetLibraryAttributesProvider
    {
        void Apply(string filename, PresetLibraryAttributeAmendments amendments);
    }
}
