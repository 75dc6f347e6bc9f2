using System.Collections.Generic;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// The input channel of a preset, bound to its InputDspConfig.
    /// </summary>
    public sealed class InputDspViewModel : DspViewModelBase
    {
        private string _name;
        private List<HeadedXOverPassesViewModel> _allXOvers;

        public InputDspViewModel(string oemId) : base(oemId)
        {
        }

        /// <summary>
        /// The config written by every value setter; set it before the values.
        /// </summary>
        public InputDspConfig Subject { get; set; }

        public string Name
        {
            get => _name;
            set => SetState(ref _name, value, v => Subject.Name = v);
        }

        /// <summary>
        /// The crossover passes of every output channel, shown on the input's crossover chart.
        /// </summary>
        public List<HeadedXOverPassesViewModel> AllXOvers
        {
            get => _allXOvers;
            set => SetProperty(ref _allXOvers, value);
        }

        protected override void WriteGain(double value) => Subject.Gain = value;
        protected override void WriteDelayTime(double value) => Subject.Delay = value;
        protected override void WriteIsGainHidden(int value) => Subject.IsGainHidden = value;
        protected override void WriteIsDelayTimeHidden(int value) => Subject.IsDelayHidden = value;
        protected override void WriteIsMuted(bool value) => Subject.IsMuted = value;
        protected override void WritePolarity(bool value) => Subject.Polarity = value;
        protected override void WriteIsPolarityHidden(int value) => Subject.IsPolarityHidden = value;
    }
}
