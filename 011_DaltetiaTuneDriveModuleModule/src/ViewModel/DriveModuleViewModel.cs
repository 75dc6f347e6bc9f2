/*
 * Follows the tune workspace's selection through event-aggregator events and decides which summary
 * sits beside the channel strip. A multi-input or multi-output selection builds a new summary view
 * model from the event payload, and the multi-input case also updates the injected input summary.
 * Every single-channel, show-all, multi-module or no-selection event clears both. All handlers run
 * on the UI thread, so SelectionSummary changes reach bindings on the thread that owns them.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Left side of the tune workspace: the strip of the selected channel, or a summary when
    /// several channels or modules are selected.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DriveModuleViewModel : BindableBase
    {
        private BindableBase _selectionSummary;

        [ImportingConstructor]
        public DriveModuleViewModel(IEventAggregator eva,
                                    SelectedDriveModuleChannelViewModel selectedChannel,
                                    MultipleDriveModuleViewModel multipleModules,
                                    InputChannelsSelectionSummaryViewModel inputChannelsSummary)
        {
            SelectedChannel = selectedChannel;
            MultipleModules = multipleModules;
            InputChannelsSummary = inputChannelsSummary;

            // The payload is copied once with ToList, so the input summary and the new selection
            // summary read the same snapshot; only Item1 of each entry goes to the summary view
            // model.
            eva.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(e =>
            {
                var selection = e.ToList();
                InputChannelsSummary.Update(selection);
                SelectionSummary = new MultipleInputChannelsSelectionSummaryViewModel(selection.Select(i => i.Item1));
            }, ThreadOption.UIThread);
            eva.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(e =>
            {
                // An output selection empties the input summary first, so input rows from an
                // earlier selection are not left on show next to the output summary.
                InputChannelsSummary.Clear();
                SelectionSummary = new MultipleOutputChannelsSelectionSummaryViewModel(e.Select(i => Tuple.Create(i.Item1, i.Item2)).ToList());
            }, ThreadOption.UIThread);
            // These events carry a payload that the handlers ignore; NoDriveModuleSelectionEvent
            // has none, so ClearSummary is subscribed directly as a method group.
            eva.GetEvent<InputChannelSelectedEvent>().Subscribe(_ => ClearSummary(), ThreadOption.UIThread);
            eva.GetEvent<OutputChannelSelectedEvent>().Subscribe(_ => ClearSummary(), ThreadOption.UIThread);
            eva.GetEvent<ShowAllChannelsEvent>().Subscribe(_ => ClearSummary(), ThreadOption.UIThread);
            eva.GetEvent<MultiDriveModulesSelectedEvent>().Subscribe(_ => ClearSummary(), ThreadOption.UIThread);
            eva.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(ClearSummary, ThreadOption.UIThread);
        }

        public SelectedDriveModuleChannelViewModel SelectedChannel { get; }

        public MultipleDriveModuleViewModel MultipleModules { get; }

        public InputChannelsSelectionSummaryViewModel InputChannelsSummary { get; }

        public BindableBase SelectionSummary
        {
            get => _selectionSummary;
            // SetProperty raises PropertyChanged only when the reference differs, so clearing an
            // already null summary notifies nothing.
            private set => SetProperty(ref _selectionSummary, value);
        }

        private void ClearSummary()
        {
            InputChannelsSummary.Clear();
            SelectionSummary = null;
        }
    }
}
