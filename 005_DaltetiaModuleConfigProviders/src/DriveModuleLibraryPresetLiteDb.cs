using System;
using System.Collections.ObjectModel;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// A preset as stored in the library's preset collection. Id is the document key; LiteDB
    /// gives a new preset the next number when it is inserted with Id 0.
    /// </summary>
    internal sealed class DriveModuleLibraryPresetLiteDb
    {
        public int Id { get; set; }

        public Guid SerialNo { get; set; }

        public AuthorisationInfo Authorisation { get; set; }

        public InputDspConfig InputChannel { get; set; }

        public Collection<OutputDspConfig> OutputChannels { get; set; }

        public int SlotNumber { get; set; }
    }
}
