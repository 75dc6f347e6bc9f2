/*
 * Declares no members; its implementation exposes Convert through IConvertPresetRepoProvider.
 */
namespace Daltetia.ModuleConfig.Providers
{
    public interface IConvertUser2MasterPresetRepoProvider
    {
      
    }
}
