using Daltetia.IO;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig {
    /// <summary>
    /// fetches configuration ranges applicable to presets
    /// </summary>
    public interface IPresetConfigRangeProvider {
        /// <summary>
        /// enumerates available high pass filters for input specs Eg., biquad, 2nd-order, 4th etc   0-15
        /// </summary>
        IReadOnlyList<IAgnosticSupportedFilter> InputHighPassFilters { get; }
        /// <summary>
        /// enumerates available high pass filters for xover specs Eg., biquad, 2nd-order, 4th etc   0-22
        /// </summary>
        IReadOnlyList<IAgnosticSupportedFilter> XOverHighPassFilters { get; }
        /// <summary>
        /// enumerates available low pass filters for xover specs Eg., biquad, 2nd-order, 4th etc   0-22
        /// </summary>
        IReadOnlyList<IAgnosticSupportedFilter> XOverLowPassFilters { get; }
        /// <summary>
        /// range of gain valid for input bells -18.0  -  18.0
        /// </summary>
        IAgnosticRangeDouble BellGainRange { get; }
        /// <summary>
        /// range of gain valid for low shelf -18.0  -  18.0
        /// </summary>
        IAgnosticRangeDouble LowShelfGainRange { get; }
        /// <summary>
        /// range of valid frequency for eq (bells and low and high shelves) typically 10.00 - 24000
        /// </summary>
        IAgnosticRangeDouble EqFrequencyRange { get; }
        /// <summary>
        /// range of valid octaves for input equalizer bell control 0.01 - 4.00
        /// </summary>
        IAgnosticRangeDouble InputBellWidthRange { get; }
        /// <summary>
        /// range of valid octaves for output equalizer bell control 0.01 -4.00
        /// </summary>
        IAgnosticRangeDouble OutputBellWidthRange { get; }
        /// <summary>
        /// range of valid slopes for input equalizer low shelf control 2 - 24
        /// </summary>
        IAgnosticRangeDouble InputLowShelfSlopeRange { get; }
        /// <summary>
        /// range of valid frequency for input equalizer low shelf control 15 - 1.8Khz
        /// </summary>
        IAgnosticRangeDouble InputLowShelfFrequencyRange { get; }
        /// <summary>
        /// range of valid frequency for input equalizer high pass filter control. typically 10.00  - 
        /// </summary>
        IAgnosticRangeDouble InputHighPassFrequencyRange { get; }
        /// <summary>
        /// range of valid frequency for crossover high pass control. typically 10.00  - 
        /// </summary>
        IAgnosticRangeDouble HighPassXoverFrequencyRange { get; }
        /// <summary>
        /// range of valid frequency for crossover low pass control. typically 10.00  - 
        /// </summary>
        IAgnosticRangeDouble LowPassXoverFrequencyRange { get; }
    }
}
