using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// A preset not yet stored in a library: IDriveModulePresetLibraryAmendable.Insert gives it an
    /// Id.
    /// </summary>
    public sealed class NewDriveModuleLibraryPreset : ICloneable
    {
        public string Name { get; set; }

        public int SlotNumber { get; set; }

        public AuthorisationInfo Authorisation { get; set; }

        public InputDspConfig InputChannel { get; set; }

        public Collection<OutputDspConfig> OutputChannels { get; set; }

        /// <summary>
        /// A deep copy: the authorisation and every channel are cloned.
        /// </summary>
        public object Clone()
        {
            return new NewDriveModuleLibraryPreset
            {
                Name = Name,
                SlotNumber = SlotNumber,
                Authorisation = (AuthorisationInfo)Authorisation?.Clone(),
                InputChannel = (InputDspConfig)InputChannel.Clone(),
                OutputChannels = new Collection<OutputDspConfig>(OutputChannels.Select(i => (OutputDspConfig)i.Clone()).ToList())
            };
        }
    }
}
