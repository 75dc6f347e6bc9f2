/*
 * Chart line series whose title is preset to driver current in amperes.
 */
using LiveCharts.Geared;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public class CurrentLineSeries : GLineSeries
    {
        public CurrentLineSeries()
        {
            Title = "Current (Amps)";
        }
    }
}
