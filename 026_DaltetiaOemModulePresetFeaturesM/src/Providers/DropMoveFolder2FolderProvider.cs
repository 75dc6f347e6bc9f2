/*
 * Moves a dragged folder into another folder in the same preset library. Apply casts both the drop
 * data and the target to FolderViewModel. It finds each folder's library provider through its
 * subject's root. When both folders resolve to the same provider, a naming provider picks a name
 * that is free among the target's preset entries. The folder subject is then moved there and
 * Complete is raised.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    /// <summary>
    /// An <see cref="IDropPayloadAgentProvider"/> allows a user to move a <see cref="FolderViewModel"/> to a <see cref="FolderViewModel"/>.
    /// </summary>
    [Export(typeof(IDropPayloadAgentProvider))]
    [DropPayloadAgentProviderMetadata(typeof(FolderViewModel), typeof(FolderViewModel), DragDropEffects.Move)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DropMoveFolder2FolderProvider : IDropPayloadAgentProvider
    {
        /// <summary>
        /// Supplies NextName, which turns the list of names already in use and a requested name
        /// into the name used for the move.
        /// </summary>
        [Import] ObjectNamingStrategyProvider _namingProvider;

        /// <inheritdoc />
        public event EventHandler Complete;

        /// <summary>
        /// Returns the display text of this provider
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Resources.String2;
        }

        /// <inheritdoc />
        public void Apply(IDropInfo dropInfo, object targetItem)
        {
            var folder = (FolderViewModel) dropInfo.Data;
            var target = (FolderViewModel)targetItem;
            var sourceProvider=(IMasterDriveModulePresetLibraryProvider)folder.Subject.Root.Provider;
            var targetProvider=(IMasterDriveModulePresetLibraryProvider)target.Subject.Root.Provider;

            // The operands are typed as an interface, so == compares references. This holds only
            // when both folders sit under the same provider instance.
            if (sourceProvider == targetProvider)
            {
                // Only DriveModulePresetInfo subitems count as taken names, because OfType drops
                // every other subitem type.
                var name = _namingProvider.NextName(target.Subject.SubItems.OfType<DriveModulePresetInfo>().Select( p=>p.Name ),folder.Subject.Name);
                folder.Subject.MoveTo(target.Subject, name);
                Complete?.Invoke(this, null);
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
}
