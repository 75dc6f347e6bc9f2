/*
 * Callback signature carrying a chosen folder and a filter index.
 */
namespace Daltetia.Host.Infrastructure.Providers
{
    internal delegate void DialogSettingsChangedDelegate(string selectedFolder, int filterIndex);
}
