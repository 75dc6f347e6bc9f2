/*
 * Wraps a drive-module preset with its preferred name, OEM id, OEM name and creation date; unlike
 * the types it holds, it has no Clone.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Oem.ModuleConfig
{
	public class OemExternalPreset
	{
		public string PreferredPresetName { get; set; }
		public string OemId { get; set; }
		public string OemName { get; set; }
		public DateTime CreationDate { get; set; }
		public NewOemExternalDriveModuleLibraryPreset Preset { get; set; }
	}
}
