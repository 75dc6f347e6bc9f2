/*
 * Holds one string constant used as a provider contract name for a paste policy.
 */
namespace Daltetia.TuneDriveModule.Module.Providers
{
    public static class CopyPastePolicyContractProviderNames
    {
        public const string PasteIfBothVisible = "Paste.if.both.entities.visible.policy";
    }
}
