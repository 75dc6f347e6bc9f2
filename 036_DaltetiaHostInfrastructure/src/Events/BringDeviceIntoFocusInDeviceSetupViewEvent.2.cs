namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.IO;

/// <summary>
/// Event bus token for the signalling an object is to be selected in the 
/// Device Setup view list.
/// </summary>
public class BringDeviceIntoFocusInDeviceSetupViewEvent : PubSubEvent<IDevice>
{
}
