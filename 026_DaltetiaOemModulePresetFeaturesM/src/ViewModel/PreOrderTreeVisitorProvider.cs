using System;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Walks a library tree root first, each folder's items in their order.
    /// </summary>
    internal sealed class PreOrderTreeVisitorProvider
    {
        /// <summary>
        /// Reports every preset below node; folders are descended into but not reported.
        /// </summary>
        public void VisitPresets(NodeBase node, Action<DriveModulePresetInfo> presetAction)
        {
            if (node is DriveModulePresetInfo preset)
            {
                presetAction(preset);
            }
            else if (node is Folder folder)
            {
                foreach (var sub in folder.SubItems)
                {
                    VisitPresets(sub, presetAction);
                }
            }
        }
    }
}
