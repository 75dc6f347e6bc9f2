using System.Collections.ObjectModel;
using Prism.Mvvm;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// One chart of a preset channel: its style, the curves drawn on it and the parameter panels
    /// shown beside it.
    /// </summary>
    public sealed class Chart : BindableBase
    {
        public ChartTypes ChartType { get; set; }
        public ChartStyleInfo ChartStyle { get; set; }
        public ObservableCollection<ResponseCurveBase> Curves { get; set; }
        public ObservableCollection<BindableBase> Points { get; set; }
    }
}
