/*
 * Chart kinds carrying Description attributes. Unspecified is set to 0 and so is the enum's
 * default. The rest count up from InputChannelEq = 1, so AllXoverChannels is 4.
 */
using System.ComponentModel;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public enum DisplayedChartType
    {
        [Description("No chart is being shown (default)")]
        Unspecified = 0,

        [Description("Input Channel EQ displayed")]
        InputChannelEq = 1,

        [Description("Output Channel EQ displayed")]
        OutputChannelEq,

        [Description("Output Channel Cross Over displayed")]
        OutputChannelXover,

        [Description("All out channel's cross overs displayed")]
        AllXoverChannels,
    }
}
