/*
 * Keeps the Presets pane choice and chart type in memory. Choosing All or Input resets the output
 * channel to 0, and only SetOutputSelected sets a channel.
 */
using System.Collections.Generic;

namespace Daltetia.Session
{
    class PresetPaneSelection : IPresetPaneSelection
    {
        /// <summary>
        /// Until a setter is called, the selection is the input pane with the Eq chart and output
        /// channel 0.
        /// </summary>
        public Pane SelectedPane { get; private set; } = Pane.Input;
        public ChartTypes ChartType { get; private set; } = ChartTypes.Eq;
        public int SelectedOutputChannel { get; private set; }

        public void SetAllSelected()
        {
            SelectedPane = Pane.All;
            SelectedOutputChannel = 0;
        }

        public void SetChartSelection(ChartTypes chartType)
        {
            ChartType = chartType;
        }
        public void SetInputSelected()
        {
            SelectedPane = Pane.Input;
            SelectedOutputChannel = 0;
        }
        public void SetOutputSelected(int channelNumber)
        {
            SelectedPane = Pane.Output;
            // The channel number is stored as given, with no range check.
            SelectedOutputChannel = channelNumber;
        }
    }
}

