/*
 * Shows the crossover graph for whichever channel the preset toolbar last asked for. An output
 * request shows that output's crossover chart and clears the list of crossovers. An input request
 * shows the input's chart together with the crossovers of all outputs. Both paths look up the
 * chart by type in the channel's chart dictionary and yield null where none exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.UserModulePreset.Features.Module.Events;
using ChartTypes = Daltetia.Tune.Charting.ChartTypes;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The crossover graph of the preset toolbar's channel: one output's crossover chart, or the
    /// input's chart with the crossovers of all outputs.
    /// </summary>
    [Export(typeof(SelectedXoverViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectedXoverViewModel : BindableBase, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private DspViewModelBase _channel;
        private Chart _chart;
        private List<HeadedXOverPassesViewModel> _xOvers;

        [ImportingConstructor]
        internal SelectedXoverViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Handlers run on the UI thread, where the bound properties are raised.
            _eventAggregator.GetEvent<ShowOutputChannelXOverEvent>().Subscribe(ShowOutput, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowInputAllXOversEvent>().Subscribe(ShowInput, ThreadOption.UIThread);
        }

        public DspViewModelBase Channel
        {
            get => _channel;
            private set => SetProperty(ref _channel, value);
        }

        public Chart Chart
        {
            get => _chart;
            private set => SetProperty(ref _chart, value);
        }

        /// <summary>
        /// The crossovers of every output; set for the input only.
        /// </summary>
        public List<HeadedXOverPassesViewModel> XOvers
        {
            get => _xOvers;
            private set => SetProperty(ref _xOvers, value);
        }

        private void ShowOutput(Daltetia.ModulePreset.Infrastructure.ViewModel.OutputDspViewModel output)
        {
            Channel = output;
            Chart = FetchXOverChart(output);
            // Cleared so the list from an earlier input request does not stay beside an output's
            // chart.
            XOvers = null;
        }

        private void ShowInput(Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel input)
        {
            Channel = input;
            Chart = FetchXOverChart(input);
            // A null input leaves Channel, Chart and XOvers all null.
            XOvers = input?.AllXOvers;
        }

        private static Chart FetchXOverChart(DspViewModelBase channel)
        {
            // Null for a null channel, a channel without charts, or one without a crossover chart;
            // the view then has no chart to show.
            if (channel?.Charts == null) return null;
            return channel.Charts.TryGetValue(ChartTypes.XOver, out var chart) ? chart : null;
        }

        public void Dispose()
        {
            // Unsubscribes both handlers so the shared instance stops reacting after disposal.
            _eventAggregator.GetEvent<ShowOutputChannelXOverEvent>().Unsubscribe(ShowOutput);
            _eventAggregator.GetEvent<ShowInputAllXOversEvent>().Unsubscribe(ShowInput);
        }
    }
}
