/*
 * Builds a LayerGroupPartition for one channel and layer layout by picking that layer's gain,
 * delay, mute and EQ parameter entities into typed partition objects. Each partition and each EQ
 * band partition gets a debug name from a running counter held by this provider instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    /// <summary>
    /// NonShared creation gives each importer its own instance, so each importer keeps its own name
    /// counter.
    /// </summary>
    [Export(typeof(GroupPartitionProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GroupPartitionProvider
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _key;

        public LayerGroupPartition Parse(ILayerModelLayout model, IInputChannel channel)
        {
            var result = new LayerGroupPartition(channel, model) { Name = NextName("LayerGroupPartition", model) };
            var picker = new EntityPickerProvider(model.NonEqCurveEntities);
            result.Gain = picker.FetchOne<InputGain>();
            result.DelayTime = picker.FetchOne<InputDelayTime>();
            result.Mute = picker.FetchOne<InputMute>();
            // Single() throws unless the layout holds exactly one FirHighShelfEqParameters.
            picker = new EntityPickerProvider(model.EqCurveParameters.OfType<FirHighShelfEqParameters>().Single().Values);
            result.HighShelf = new HighShelfPartition(channel, model) { Name = NextName("HighShelfPartition", model), Gain = picker.FetchOne<EqHighShelfFirGainInput>(), Frequency = picker.FetchOne<EqHighShelfFirFrequencyInput>() };
            // Bells are ordered by Index, so the list order follows band index and not the order
            // of the layout's collection. Low shelves below are handled the same way.
            var bels = model.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList();
            var retvalBelss = new List<BellPartition>();

            foreach (var item in bels)
            {
                picker = new EntityPickerProvider(item.Values);
                retvalBelss.Add(new BellPartition(channel, model) { Name = NextName("BellPartition", model), Index = item.Index, Gain = picker.FetchOne<BellGainInput>(), Frequency = picker.FetchOne<BellFrequencyInput>(), Width = picker.FetchOne<BellWidthInput>() });
            }

            result.Bells = retvalBelss;
            var lows = model.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index).ToList();
            var retvalLows = new List<LowShelfPartition>();

            foreach (var item in lows)
            {
                picker = new EntityPickerProvider(item.Values);
                retvalLows.Add(new LowShelfPartition(channel, model) { Name = NextName("LowShelfPartition", model), Index = item.Index, Gain = picker.FetchOne<EqLowShelfGainInput>(), Frequency = picker.FetchOne<EqLowShelfFrequencyInput>(), Slope = picker.FetchOne<EqLowShelfSlopeInput>() });
            }

            result.LowShelfs = retvalLows;
            return result;
        }

        private string NextName(string prefix, ILayerModelLayout model)
        {
            // For example, prefix "BellPartition" with counter 4, channel 2 and layer 1 gives
            // "BellPartition#4 Chan#2, Layer#1", and the counter moves on to 5.
            return $"{prefix}#{_key++} Chan#{model.ChannelNumber}, Layer#{model.LayerNumber}";
        }
    }
}
