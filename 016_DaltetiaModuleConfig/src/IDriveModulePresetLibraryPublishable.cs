using System.Threading.Tasks;

namespace Daltetia.ModuleConfig;

public interface IDriveModulePresetLibraryPublishable
{
    /// <summary>
    /// Creates a new preset repository document (the manuscript), using the root folder only, and assigning it the given name.
    /// </summary>
    Task<IPresetLibraryManuscript> CreateManuscript(string repositoryName, string companyName, string versionNumber, string companyUrl, IConvertPresetRepoProvider convertPresetRepoProvider);
}
