namespace Daltetia.Host.Infrastructure.Events;

using System.ComponentModel;

/// <summary>
/// Specifies which graph the recipient of a channel selection shows.
/// </summary>
[DefaultValue(GraphView.Current)]
public enum GraphView
{
    /// <summary>
    /// Current leaves the choice of graph to the recipient and is the declared default.
    /// </summary>
    [Description("Specifies the recipient determines what graph to show")]
    Current = 0,

    [Description("Specifies the recipient module show the EQ curves")]
    Eq = 1,

    [Description("Specifies the recipient module show the XOver curves")]
    Xover = 2,
}
