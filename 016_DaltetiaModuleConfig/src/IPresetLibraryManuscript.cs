using System;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// represents the essential properties required to create a sharing, simplification, copyproofing or 
    /// indexing info process where a user or Party receives a folder of files or addresses a device on their network\
    /// delivery of their library (purchase, license policy) or a specific driver and the commands to address it, 
    /// by folder and preset number it becomes configurable by thier repository name with no knowledge of what the device in the 
    /// signal chain is.  Used to distribute repositories to reliably configured studios devices all over the world without the artist needing hardware
    /// or the user doing anything more than hitting apply to the hardware 
    /// </summary>
    public interface IPresetLibraryManuscript
    {
        /// <summary>
        /// id of the repository of presets coming from the provider of the devices
        /// </summary>
        Guid RepositoryId { get; }
        /// <summary>
        /// where to place the file so it can be used
        /// </summary>
        string FilePath { get; }
        /// <summary>
        /// given name for the repository
        /// </summary>
        string RepositoryName { get; }
        /// <summary>
        /// version of the library or device made, sold or given by party A
        /// </summary>
        string VersionNo { get; }
        /// <summary>
        /// name of the company doing proofing to be receipient
        /// </summary>
        string CompanyName { get; }
    }
}
