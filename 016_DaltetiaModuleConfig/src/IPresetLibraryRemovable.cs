using System.Linq;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// signifies that a preset as part of a public or private repository may be 
    /// removed from the users library
    /// </summary>
    public interface IPresetLibraryRemovable
    {
        /// <summary>
        /// remove preset from db permanently
        /// </summary>
        void PermanentlyDelete();
        /// <summary>
        /// remove a preset from a users repository and move it to a recycle bin essentially
        /// </summary>
        void MoveToRecycleBin();
    }
}
