/*
 * Internal callback delegate that passes a selected folder path and a filter index.
 */
namespace Daltetia.Host.Infrastructure.Providers;

internal delegate void DialogSettingsChangedDelegate(string selectedFolder, int filterIndex);
