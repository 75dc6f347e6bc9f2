using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// An output's crossover filters, limiters and amplifier gain. XMaxLimiter and AscAmpGain are
    /// null when the source model has none, and stay null in a clone.
    /// </summary>
    [Serializable]
    public sealed class OutputDspXOverConfig : ICloneable
    {
        public XOverPassConfig HighPass { get; set; }

        public XOverPassConfig LowPass { get; set; }

        public XMaxLimiterConfig XMaxLimiter { get; set; }

        public TMaxLimiterConfig TMaxLimiter { get; set; }

        public VxLimiterConfig VxLimiter { get; set; }

        public AscAmpGainConfig AscAmpGain { get; set; }

        public object Clone()
        {
            return new OutputDspXOverConfig
            {
                HighPass = (XOverPassConfig)HighPass?.Clone(),
                LowPass = (XOverPassConfig)LowPass?.Clone(),
                XMaxLimiter = (XMaxLimiterConfig)XMaxLimiter?.Clone(),
                TMaxLimiter = (TMaxLimiterConfig)TMaxLimiter?.Clone(),
                VxLimiter = (VxLimiterConfig)VxLimiter?.Clone(),
                AscAmpGain = (AscAmpGainConfig)AscAmpGain?.Clone()
            };
        }
    }
}
