/*
 * Creates an empty preset, stores it in the folder's library and lists it in the folder, using the
 * id the library returns.
 */
using System.IO;
using System.Windows;

using Daltetia.ModuleConfig;
using Daltetia.Data;
using Daltetia.Tune.Charting;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
	internal class EmptyPresetConfigurator
	{
		internal static IDriveModuleLibraryPreset Create(INewDriveModuleLibraryPresetFactory factory, int defaultOutputCount, AuthorisationInfo defaultAuth, Folder folder, int slotNumber)
		{
			var preset = factory.Create(Properties.Resources.DspDefaultName, defaultOutputCount, defaultAuth);

			// The name is blanked after creation, so the folder entry below is also added with an
			// empty name.
			preset.Name = string.Empty;

			// The default authorisation replaces the factory's only when the account id is blank
			// and a default was given.
			if (string.IsNullOrWhiteSpace(preset.Authorisation.AccountId) && defaultAuth != null)
			{
				preset.Authorisation = defaultAuth;
			}

			// The root provider must implement IDriveModulePresetLibraryAmendable or this cast
			// throws.
			var p = ((IDriveModulePresetLibraryAmendable)folder.Root.Provider).Insert(preset);
			folder.AddPreset(preset.Name, defaultOutputCount, p.Id, slotNumber);

			return p;
		}
	}
}
