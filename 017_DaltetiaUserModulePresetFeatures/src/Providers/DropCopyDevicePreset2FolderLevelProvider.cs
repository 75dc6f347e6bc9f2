/*
 * Drop handler for device presets released onto a folder level with the Copy effect. It pulls the
 * device preset payload out of the drop and hands its presets, its device and the target folder to
 * the inherited Apply, with no cancellation token.
 */
using GongSolutions.Wpf.DragDrop;
using Daltetia.Host.Infrastructure;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using Daltetia.UserModulePreset.Features.Module.Resources;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    [Export(typeof(IDropPayloadAgentProvider))]
    [DropPayloadAgentProviderMetadata(typeof(DevicePresetDropDataObject), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DropCopyDevicePreset2FolderLevelProvider : CopyDevicePreset2FolderLevelProvider, IDropPayloadAgentProvider
    {
        public override string ToString() => SourceCodeResources.DropDevicePresetCopy2FolderLevel;

        /// <summary>
        /// The payload is looked for first in the drop data and then in the drag data; if neither
        /// holds a DevicePresetDropDataObject, an InvalidCastException naming both values is thrown
        /// before any work starts.
        /// </summary>
        public void Apply(IDropInfo dropInfo, object targetItem)
        {
            DevicePresetDropDataObject payload = null;
            var isValidForDataType = dropInfo.Data as DevicePresetDropDataObject;
            if (isValidForDataType != null)
            {
                payload = isValidForDataType;
            }
            else
            {
                var isValidForDragInfo = dropInfo.DragInfo.Data as DevicePresetDropDataObject;
                if (isValidForDragInfo != null)
                {
                    payload = isValidForDragInfo;
                }
                else
                {
                    throw new InvalidCastException(
                        $"unable to cast {dropInfo.Data} or {dropInfo.DragInfo.Data} to type of {nameof(DevicePresetDropDataObject)}");
                }
            }
            var target = (FolderLevelViewModel)targetItem;

            // CancellationToken.None means this path cannot cancel the copy; results arrive
            // through the inherited events.
            Apply(payload.Presets, payload.Device, target.Subject, CancellationToken.None);
        }
    }
}
