/*
 * Declares the Prism pub/sub events a channel strip raises to ask for EQ, crossover or log views.
 * The three DriveModule events cover a whole module, and the three IOutputDspModel events target
 * one output channel.
 */
using Prism.Events;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModule.Module.Events
    {
    sealed class ChannelStripShowInputEqEvent
        :PubSubEvent<DriveModule>
        {
        }

    sealed class ChannelStripShowAllLogsEvent
    : PubSubEvent<DriveModule>
    {
    }


    sealed class ChannelStripShowAllXoverCurvesEvent
   : PubSubEvent<DriveModule>
    {
    }

    sealed class ChannelStripShowOutputEqEvent
        : PubSubEvent<IOutputDspModel>
        {
        }

    sealed class ChannelStripShowOutputXoverEvent
        : PubSubEvent<IOutputDspModel>
        {
        }

    sealed class ChannelStripShowLogsEvent
    : PubSubEvent<IOutputDspModel>
    {
    }
}
