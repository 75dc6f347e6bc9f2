namespace Daltetia.ModuleConfig;

/// <summary>
/// Provides conversions to the latest repository schema.
/// </summary>
public interface IConvertPresetRepoProvider
{
    void Convert(string sourceFilePath);
    /// <summary>
    /// Same as the other overload, plus an archive name.
    /// </summary>
    void Convert(string sourceFilePath, string archiveName);
}
