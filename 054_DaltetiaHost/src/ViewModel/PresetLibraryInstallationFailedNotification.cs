/*
 * Marks a failed preset library installation by its type alone, adding nothing to its base.
 */
namespace Daltetia.Host.ViewModel
{
    sealed class PresetLibraryInstallationFailedNotification : PresetLibraryInstallationOutcomeNotificationBase
    {
    }
}
