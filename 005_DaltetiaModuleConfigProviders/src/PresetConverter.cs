/*
 * Converts between the preset type used by callers and the one stored in LiteDB. ToInternalPreset
 * clones the authorisation, input channel and every output channel before storing them.
 * ToExternalPreset assigns the stored objects as they are and stamps the result with the
 * connection's origin info.
 */
using System;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>Convert internal DriveModule into internal db preset code.</summary>
	internal sealed class PresetConverter
	{
		public DriveModuleLibraryPresetLiteDb ToInternalPreset(DriveModuleLibraryPreset source)
		{
			// Any of source's Authorisation, InputChannel or OutputChannels being null throws
			// here, because Clone or Select is called on it directly.
			var preset = new DriveModuleLibraryPresetLiteDb
			{
				Id				= source.Id,
				Authorisation	 = (AuthorisationInfo) source.Authorisation.Clone(),
				InputChannel	 = (InputDspConfig) source.InputChannel.Clone(),
				OutputChannels   = new System.Collections.ObjectModel.Collection<OutputDspConfig>(source.OutputChannels.Select(i => (OutputDspConfig) i.Clone()).ToList()),
				SerialNo		 = source.SerialNo,
				SlotNumber	   = source.SlotNumber,
			};

			return preset;
		}

		/// <summary>Convert from internal database encoding to [external] drive module preset.</summary>
		public DriveModuleLibraryPreset ToExternalPreset(DriveModuleLibraryPresetLiteDb config, LiteDbConnection conn)
		{
			// No Clone call is made in this direction, so the returned preset holds the same
			// Authorisation, InputChannel and OutputChannels objects as the stored record.
			var preset = new DriveModuleLibraryPreset(conn.Info.OriginInfo)
			{
				 Authorisation	= config.Authorisation, 
				 Id				= config.Id,
				 InputChannel	= config.InputChannel,
				 SerialNo		= config.SerialNo,
				 SlotNumber	    = config.SlotNumber,
				 OutputChannels	= config.OutputChannels,
			};
			return preset;
		}
	}
}
