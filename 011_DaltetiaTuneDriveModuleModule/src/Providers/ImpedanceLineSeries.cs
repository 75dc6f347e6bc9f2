using LiveCharts.Geared;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public class ImpedanceLineSeries : GLineSeries
    {
        public ImpedanceLineSeries()
        {
            // Also used as the label of the matching y axis.
            Title = "Impedance (Ohms)";
        }
    }
}
