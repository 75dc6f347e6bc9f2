/*
 * Builds a one-line text stating how many input channels are selected and across how many distinct
 * devices; it is computed once, in the constructor.
 */
using Prism.Mvvm;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class MultipleInputChannelsSelectionSummaryViewModel
        : BindableBase
    {
        #region Binding Props

        public string SelectionNarrative { get; private set; }

        #endregion

        public MultipleInputChannelsSelectionSummaryViewModel(IEnumerable<Data.IInputChannel> selection)
        {
            var deviceCount = selection.Select(i => i.Device).Distinct().Count();
            // Channels are counted as entries, not distinct, so a channel listed twice counts
            // twice.
            var channelCount = selection.Count();

            Update(deviceCount, channelCount);
        }

        private void Update(int deviceCount, int channelCount)
        {
            // Example: 3 channels on 2 devices gives "3 input channels selected across 2 devices";
            // any single-device selection uses "in 1 device".
            var deviceText = deviceCount == 1
                ? "in 1 device"
                : $"across {deviceCount} devices";
            SelectionNarrative = $"{channelCount} input channels selected {deviceText}";
            RaisePropertyChanged(nameof(SelectionNarrative));
        }
    }
}
