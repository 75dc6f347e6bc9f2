/*
 * Conversion contract taking a file path and a name for the converted library's root folder.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
    public interface IConvertMaster2UserPresetRepoProvider
    {
        void Convert(string sourceFilePath, string archiveName);
    }
}
