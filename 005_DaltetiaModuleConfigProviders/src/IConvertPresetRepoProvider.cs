/*
 * Conversion contract taking only the path of the library file to convert.
 */
namespace Daltetia.ModuleConfig.Providers
{
    public interface IConvertPresetRepoProvider
    {
        void Convert(string sourceFilePath);
    }
}
