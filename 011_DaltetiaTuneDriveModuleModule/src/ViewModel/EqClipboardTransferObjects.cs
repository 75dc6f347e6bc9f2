using System;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Flat state of one EQ curve on the clipboard: a flat curve is pasted flat, keeping the gain
    /// it returns to when unflattened.
    /// </summary>
    [Serializable]
    public sealed class CurveFlatStateClipboardTransferObject
    {
        public EqCurveType Curve { get; set; }

        public int Index { get; set; }

        public bool IsFlat { get; set; }

        public double PreviousGain { get; set; }
    }

    /// <summary>
    /// All-pass mode of one output bell on the clipboard.
    /// </summary>
    [Serializable]
    public sealed class AllPassStateClipboardTransferObject
    {
        public int Index { get; set; }

        public bool IsAllPassFilterMode { get; set; }

        public double PreviousAllPassGain { get; set; }
    }
}
