/*
 * Imports files dropped from Windows onto a preset folder. Apply resolves the target to a Folder,
 * either directly or through a FolderLevelViewModel whose library is not read-only. It then reads
 * each dropped file as JSON and adds the parsed external preset to the folder. A file that fails
 * JSON reading is instead checked for library import and, if accepted, copied in as a database
 * folder. Complete is raised at the end of each call that doesn't throw, including the read-only
 * return.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Windows;
using System.ComponentModel.Composition;

using GongSolutions.Wpf.DragDrop;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.Oem.ModuleConfig;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using Newtonsoft.Json;



namespace Daltetia.OemModulePreset.Features.Module.Providers
{
	/// <summary>
	/// Responsible for dropping a Windows file object onto a preset folder.
	/// </summary>
	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(DataObject), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropWindowsObject2FolderProvider : IDropPayloadAgentProvider
	{
		private readonly ExportFactory<CopyDbFolder2FolderLevelProvider> _copyDbFactory;
		private readonly ExportFactory<CheckLibraryImportProvider> _checkImportFactory;

		[ImportingConstructor]
		public DropWindowsObject2FolderProvider(ExportFactory<CopyDbFolder2FolderLevelProvider> copyDbProvider, ExportFactory<CheckLibraryImportProvider> checkImportProvider)
		{
			_copyDbFactory = copyDbProvider;
			_checkImportFactory = checkImportProvider;
		}

		public event EventHandler Complete;


		public override string ToString()
		{
			return "Drop/Move Preset -> Folder";
		}

		public void Apply(IDropInfo dropInfo, object targetItem)
		{

			Folder folder = targetItem as Folder;
			FolderLevelViewModel flvm = targetItem as FolderLevelViewModel;
			
			// A target that is already a Folder is used as is; only view-model targets go through
			// the read-only check.
			if ( folder == null && flvm != null) 
			{
				// The check applies only when the root provider implements IPresetLibraryReadOnly;
				// otherwise the library counts as writable.
				if( flvm.Subject.Root.Provider is IPresetLibraryReadOnly pLibrary && pLibrary.IsReadOnly)
				{
					Complete?.Invoke(this, EventArgs.Empty);
					return;
				}
				
				folder = flvm.Subject;
			} 

			// If the target is neither type, or the drag data is not a DataObject, nothing is
			// added but Complete still fires.
			if ( folder != null && dropInfo.Data is DataObject obj)
			{
				if (obj.ContainsFileDropList())
				{
					StringCollection droppedFilePaths = obj.GetFileDropList();

					// Each path is handled on its own. Only JsonReaderException is caught, so a
					// failure on one file of that kind doesn't stop the loop, but any other
					// exception leaves Apply before Complete.
					foreach ( string path in droppedFilePaths)
					{
						try
						{
							using(StreamReader reader = new StreamReader(path))
							{
								string json = reader.ReadToEnd();

								OemExternalPreset p = JsonConvert.DeserializeObject<OemExternalPreset>(json);

								OemExternalPreset preset =  p;

								// The parsed preset's output channel count is stored with the
								// folder entry, in slot 0.
								folder.AddPreset(preset.PreferredPresetName, preset.Preset.OutputChannels.Count, 567, 0);
								
							}
						}
						catch (JsonReaderException)
						{
							// Both helpers are created fresh for each failing file and disposed
							// after it; the copy runs only if the check accepts the path against
							// the target library's provider.
							using( ExportLifetimeContext<CheckLibraryImportProvider> readContext = _checkImportFactory.CreateExport())
							{
								using( ExportLifetimeContext<CopyDbFolder2FolderLevelProvider> copyContext = _copyDbFactory.CreateExport())
								{
									if(readContext.Value.CheckFileCanBeImported(path, folder?.Root?.Provider))
									{
										copyContext.Value.Apply(new FolderCopySource { Location = path, Path = string.Empty, IncludeRoot = false }, folder);
									}
								}
							}
						}
					}
				}
			}
			
				Complete?.Invoke(this, EventArgs.Empty);
	
		}

	}
}
