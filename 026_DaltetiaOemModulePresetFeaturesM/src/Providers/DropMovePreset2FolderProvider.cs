/*
 * Moves a dragged preset into a folder of the same library, picking a name that fits among the
 * presets already there. Apply casts the drag data and the target to their view models and
 * compares the root library providers of both. Only when they are the same provider does it take a
 * fresh naming strategy from the factory, move the preset under the chosen name and raise
 * Complete.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;

using GongSolutions.Wpf.DragDrop;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
	/// <summary>
	/// Responsible for moving a module preset around library on drop.
	/// </summary>
	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderViewModel), DragDropEffects.Move)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DropMovePreset2FolderProvider : IDropPayloadAgentProvider
	{
		/// <summary>
		/// A factory rather than one instance, so each drop gets its own naming strategy, disposed
		/// when the using block ends.
		/// </summary>
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		[ImportingConstructor]
		public DropMovePreset2FolderProvider( ExportFactory<ObjectNamingStrategyProvider> factory )
		{
			_factory = factory;
		}
		public event EventHandler Complete;


		public override string ToString()
		{
			return Properties.Resources.String1;
		}

		public void Apply(IDropInfo dropInfo, object targetItem)
		{
			var data = (Host.Infrastructure.PresetDragDropDataObject)dropInfo.Data;
			var sourceItem = (PresetInfoViewModel)data.SourceItem;
			var viewModel = (FolderViewModel)targetItem;
			var targetProvider = (IMasterDriveModulePresetLibraryProvider)viewModel.Subject.Root.Provider;
			var sourceProvider = (IMasterDriveModulePresetLibraryProvider)sourceItem.Subject.Root.Provider;
			// Reference comparison: a drop across libraries changes nothing and raises no
			// Complete.
			if( targetProvider == sourceProvider )
			{
				using( var export = _factory.CreateExport() )
				{
					var provider = export.Value;
					// Only DriveModulePresetInfo sub-items of the target folder count as existing
					// names; the source name is passed as the starting point.
					var newName = provider.NextName(viewModel.Subject.SubItems.OfType<DriveModulePresetInfo>().Select(p => p.Name), sourceItem.Subject.Name);
					sourceItem.Subject.MoveTo(viewModel.Subject, newName);
				}
				Complete?.Invoke(this, null);
			}
		}
	}
}
