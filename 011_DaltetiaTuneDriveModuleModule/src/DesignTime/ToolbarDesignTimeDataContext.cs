/*
 * Fills the toolbar view with fixed sample data at design time: a channel name for a test input,
 * four channel selector buttons and the chart-type buttons. MockEva fills the IEventAggregator
 * constructor parameters, and any GetEvent call on it throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using Daltetia.Data;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.DesignTime
{
    sealed class ToolbarDesignTimeDataContext
    {
        internal class MockEva :IEventAggregator
        {
            public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
            {
                throw new NotImplementedException();
            }
        }

        public ChannelNameViewModel SelectedChannelName { get; }

        public List<ChannelSelectorButtonViewModelBase> Channels { get; }

        public ChartTypeSelectionButtonsCollection SelectedChartTypeButtons { get; }

        public ToolbarDesignTimeDataContext()
        {

            SelectedChannelName=new ChannelNameViewModel(new MockEva());

            // Show gets a namer view model built from the label "TEST" and a BandInfoPath whose
            // inbound and outbound bindings are both binary-string bindings.
            SelectedChannelName.Show(new InputChannelNamerViewModel("TEST",new BandInfoPath { InboundBinding = new InboundBindingBinaryString(),OutboundBinding = new OutboundBindingBinaryString()}));

            // The list order is the button order: one show-all button, one input, then two
            // outputs.
            Channels = new List<ChannelSelectorButtonViewModelBase>
        {
            new ShowAllChannelsToolbarButtonViewModel{Name = "ALL"},
            new InputChannelToolbarButtonViewModel{Name = "IN"},
            new OutputChannelToolbarButtonViewModel{Name = "OUT1"},
            new OutputChannelToolbarButtonViewModel{Name = "OUT2"}
        };

            SelectedChartTypeButtons = new ChartTypeSelectionButtonsCollection(new MockEva());
        }
    }
}
