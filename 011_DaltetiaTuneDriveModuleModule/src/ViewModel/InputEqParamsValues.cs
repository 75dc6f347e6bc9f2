/*
 * Holds equalizer filter inputs as settable property pairs, one holder for a low-shelf filter and
 * one for a bell filter; each parameter pairs a hide input with its value input.
 */
using System.Windows;
using System.Windows.Controls;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Internal to its assembly; its third pair covers slope.
    /// </summary>
    sealed class MultiValueInputLowShelfParams

    {
        public EqLowShelfHideFrequencyInput HideFreq { get; set; }
        public EqLowShelfFrequencyInput Freq { get; set; }

        public EqLowShelfHideGainInput HideGain { get; set; }
        public EqLowShelfGainInput Gain { get; set; }

        public EqLowShelfHideSlopeInput HideSlope { get; set; }
        public EqLowShelfSlopeInput Slope { get; set; }

       

    }




    /// <summary>
    /// Public; its third pair covers width instead of slope.
    /// </summary>
    public sealed class InputBellParamsValues
    {
        public BellHideFrequency FrequencyHide { get; set; }
        public BellFrequencyInput Frequency { get; set; }

        public BellHideGain GainHide { get; set; }
        public BellGainInput Gain { get; set; }

        public BellHideWidth WidthHide { get; set; } 
        public BellWidthInput Width { get; set; }


    }

}
