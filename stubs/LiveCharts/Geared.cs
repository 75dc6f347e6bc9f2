// Stand-in for LiveCharts.Geared 0.9 (not served by NuGet here): a line series kind, draws nothing.
using LiveCharts.Wpf;

namespace LiveCharts.Geared
{
    /// <summary>Line series meant for many points; here it holds the same settings as <see cref="LineSeries"/>.</summary>
    public class GLineSeries : LineSeries
    {
    }
}
