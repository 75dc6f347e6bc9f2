using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// A chart of response curves with the parameter panel beside it. Disposing releases the
    /// parameter view models, which detach from the channel's entities.
    /// </summary>
    internal abstract class CurvesChartViewModelBase : BindableBase, IDisposable
    {
        public ChartStyleInfo ChartStyle { get; set; }

        public ObservableCollection<ResponseCurveBase> Curves { get; set; }

        public List<object> CurveParameters { get; set; }

        public virtual void Dispose()
        {
            CurveParameters?.OfType<IDisposable>().ToList().ForEach(i => i.Dispose());
            CurveParameters?.OfType<ChannelOutputXoverViewModel>().SelectMany(i => i.CurveParameters).OfType<IDisposable>().ToList().ForEach(i => i.Dispose());
            Curves?.ToList().ForEach(i => i.Dispose());
        }
    }

    /// <summary>
    /// EQ of one input channel: high pass, low shelves, bells and the FIR high shelf, summed.
    /// </summary>
    internal sealed class InputEqViewModel : CurvesChartViewModelBase
    {
        public InputEqViewModel(DriveModule module, IInputDspModel channel)
        {
            Module = module;
            Channel = channel;
        }

        public DriveModule Module { get; }

        public IInputDspModel Channel { get; }

        internal SummedFrequencyResponseCollection SummedResponses { get; set; }

        public override void Dispose()
        {
            base.Dispose();
            SummedResponses?.Dispose();
        }
    }

    /// <summary>
    /// EQ of one output channel: low shelf, bells and high shelf, summed.
    /// </summary>
    internal sealed class OutputEqViewModel : CurvesChartViewModelBase
    {
        public OutputEqViewModel(IOutputDspModel channel)
        {
            Channel = channel;
        }

        public IOutputDspModel Channel { get; }

        internal SummedFrequencyResponseCollection SummedResponses { get; set; }

        public override void Dispose()
        {
            base.Dispose();
            SummedResponses?.Dispose();
        }
    }

    /// <summary>
    /// Crossover of one output channel, with its limiters and driver impedance.
    /// </summary>
    internal sealed class OutputXoverViewModel : CurvesChartViewModelBase
    {
        public OutputXoverViewModel(IOutputDspModel channel)
        {
            Channel = channel;
        }

        public IOutputDspModel Channel { get; }
    }

    /// <summary>
    /// Crossovers of every output of a drive module on one chart.
    /// </summary>
    internal sealed class CombinedOutputXoverViewModel : CurvesChartViewModelBase
    {
        public CombinedOutputXoverViewModel(DriveModule module)
        {
            Module = module;
        }

        public DriveModule Module { get; }
    }
}
