/*
 * Exposes a Start method and a Completed event typed as EventHandler.
 */
using System;

namespace Daltetia.ModuleConfig
{
    public interface IDriveModulePresetLibraryDiscoveryProvider
    {
        event EventHandler Completed;

        void Start();
    }
}
