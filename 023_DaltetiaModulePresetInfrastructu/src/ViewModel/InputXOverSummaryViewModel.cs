using System.Collections.Generic;
using Prism.Mvvm;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Summary entry of one output channel on the input crossover chart, holding the channel's
    /// crossover passes.
    /// </summary>
    public sealed class InputXOverSummaryViewModel : BindableBase
    {
        public InputXOverSummaryViewModel(OutputDspViewModel channel)
        {
            Channel = channel;
        }

        public OutputDspViewModel Channel { get; }

        public List<BindableBase> Passes { get; set; }
    }
}
