using System.Threading.Tasks;
using Daltetia.FullMode.Module.Models;

#nullable disable

namespace Daltetia.FullMode.Module.Services
{
    /// <summary>
    /// Service for loading and processing device archive data
    /// </summary>
    public interface IArchiveService
    {
        /// <summary>
        /// Loads and parses a DDN archive file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the DDN file</param>
        /// <returns>Task containing the device state model</returns>
        Task<ArchiveDeviceState> LoadArchiveFileAsync(string filePath);

        /// <summary>
        /// Loads and parses a DDN archive file synchronously
        /// </summary>
        /// <param name="filePath">Path to the DDN file</param>
        /// <returns>The device state model</returns>
        ArchiveDeviceState LoadDdnFile(string filePath);
    }
}
