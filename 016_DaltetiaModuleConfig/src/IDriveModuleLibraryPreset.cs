/*
 * Preset data: integer Id, Guid serial number, authorisation info, one input config and a
 * collection of output configs.
 */
using System;
using System.Collections.ObjectModel;

namespace Daltetia.ModuleConfig
{
    public interface IDriveModuleLibraryPreset
    {
        int Id { get; }

        Guid SerialNo { get; }

        AuthorisationInfo Authorisation { get; }

        InputDspConfig InputChannel { get; }

        Collection<OutputDspConfig> OutputChannels { get; }
    }
}
