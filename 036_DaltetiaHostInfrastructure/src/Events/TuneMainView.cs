using Prism.Events;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Events
{
    /*
     * Payload: IInputChannel
     */

    public class BringInputChannelIntoFocusInTuneViewEvent : PubSubEvent<IInputChannel>
    {

    }

    /*
     * Payload: IOutputDspModel
     */

    public class BringOutputChannelIntoFocusInTuneViewEvent : PubSubEvent<IOutputDspModel>
    {
    }
}
