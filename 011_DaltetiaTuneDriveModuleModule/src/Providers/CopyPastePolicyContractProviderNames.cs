/*
 * Contract name for the paste policy used when both entities are visible.
 */
namespace Daltetia.TuneDriveModule.Module.Providers
{
    public static class CopyPastePolicyContractProviderNames
    {
        public const string PasteIfBothVisible = "Paste.if.both.entities.visible.policy";
    }
}
