/*
 * Builds a one-line text stating how many distinct output DSP models are selected and across how
 * many distinct source devices of their drive modules.
 */
using Prism.Mvvm;

using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class MultipleOutputChannelsSelectionSummaryViewModel
        : BindableBase
    {
        #region Binding Props

        public string SelectionNarrative { get; private set; }

        #endregion

        public MultipleOutputChannelsSelectionSummaryViewModel(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection)
        {
            var deviceCount = selection.Select(i => i.Item1.SourceDevice).Distinct().Count();
            // Unlike the device count, this counts distinct DSP models, so one model paired with
            // two drive modules counts once.
            var channelCount = selection.Select(i => i.Item2).Distinct().Count();

            Update(deviceCount, channelCount);
        }

        private void Update(int deviceCount, int channelCount)
        {
            // Example: 4 outputs on one source device gives "4 output channels selected in 1
            // device"; an empty selection gives "0 output channels selected across 0 devices".
            var deviceText = deviceCount == 1
                ? "in 1 device"
                : $"across {deviceCount} devices";
            SelectionNarrative = $"{channelCount} output channels selected {deviceText}";
            RaisePropertyChanged(nameof(SelectionNarrative));
        }
    }
}
