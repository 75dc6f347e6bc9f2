using System.Collections.Generic;
using System.Windows.Media;
using Prism.Mvvm;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// The high-pass and low-pass panels of one output channel, headed by the channel and drawn in
    /// the colour of its crossover.
    /// </summary>
    public sealed class HeadedXOverPassesViewModel : BindableBase
    {
        public Brush CurveColor { get; set; }
        public OutputDspViewModel Channel { get; set; }
        public IReadOnlyList<ResponseCurveParamViewModelBase> Passes { get; set; }
    }
}
