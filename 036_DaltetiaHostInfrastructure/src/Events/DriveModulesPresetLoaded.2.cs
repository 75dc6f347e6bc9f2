namespace Daltetia.Host.Infrastructure.Events;

using System.Collections.Generic;
using Prism.Events;
using Daltetia.ModuleConfig;

/// <summary>
/// Use to signal the load request from the database of the IDriveModule DSP data is complete.<br/>
/// For example, the event is sent from the Master Library module when the request for DSP digial data
/// is completed.
/// </summary>
public sealed class DriveModulesPresetLoaded : PubSubEvent<IEnumerable<IDriveModule>>
{
}
