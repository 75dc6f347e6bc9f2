namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.Data;

/// <summary>
/// Event bus token for the signalling an object is to be selected in the 
/// DriveModule Setup view list.
/// </summary>
public class BringInputChannelIntoFocusInTuneViewEvent : PubSubEvent<IInputChannel>
{
}
