/*
 * Identifies which chart is shown: none, input EQ, output EQ, one output crossover or all output
 * crossovers. Each member carries a Description attribute text.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Prism.Mvvm;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [SuppressMessage("Minor Code Smell", "S2344:Enumeration type names should not have \"Flags\" or \"Enum\" suffixes", Justification = "<Pending>")]
    public enum DisplayedChartType
    {
        /// <summary>
        /// As the first member, Unspecified is the enum's default value.
        /// </summary>
        [Description("No chart is being shown (default)")]
        Unspecified,

        [Description("Input Channel EQ displayed")]
        InputChannelEq,

        [Description("Output Channel EQ displayed")]
        OutputChannelEq,

        [Description("Output Channel Cross Over displayed")]
        OutputChannelXover,

        [Description("All out channel's cross overs displayed")]
        AllXoverChannels
    }
}
