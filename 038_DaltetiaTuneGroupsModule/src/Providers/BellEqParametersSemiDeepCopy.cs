/*
 * Keeps a serializable snapshot of a bell EQ band's frequency, gain and width, copied either
 * directly from host curve parameters or by picking typed inputs from a parameter collection.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Tune.Groups.Module.Providers;

[Serializable]
internal sealed class BellEqParametersSemiDeepCopy
{
    public double Frequency { get; set; }
    public double Gain { get; set; }
    public double Width { get; set; }

    public void SemiDeepCopy(Host.Infrastructure.Providers.GroupBellCurveParams bellParams)
    {
        // A null source leaves all three values as they were.
        if (bellParams is null) return;

        Frequency = bellParams.Frequency;
        Gain = bellParams.Gain;
        Width = bellParams.Width;
    }

    public void SemiDeepCopy(BellEqParameters bellParams)
    {
        if (bellParams is null) return;

        // Each value is found by its input type within the source's values.
        var picker = new Host.Infrastructure.Providers.EntityPickerProvider(bellParams.Values);

        Frequency = picker.FetchOne<BellFrequencyInput>().Value;
        Gain = picker.FetchOne<BellGainInput>().Value;
        Width = picker.FetchOne<BellWidthInput>().Value;
    }
}
