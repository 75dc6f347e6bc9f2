/*
 * Splits one layer layout into a LayerGroupPartition for an input channel. Gain, delay time and
 * mute come from the layout's non-EQ entities. Then one high-shelf partition, one bell partition
 * per bell parameter set and one low-shelf partition per low-shelf set are built, each from its
 * own entity list. NonShared creation gives every importer its own instance and name counter.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers.Groups;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(GroupPartitionProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GroupPartitionProvider
    {
        /// <summary>
        /// Counts every partition named by this instance, so names are unique within it but restart
        /// at 0 in each new instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _key = 0;

        /// <summary>
        /// Post-increments the counter. For example, the first Parse of channel 3, layer 1 names
        /// the whole partition "LayerGroupPartition#0 Chan#3, Layer#1" and the high shelf
        /// "HighShelfPartition#1 Chan#3, Layer#1".
        /// </summary>
        private string NextName(string prefix, ILayerModelLayout model) => $"{prefix}#{_key++} Chan#{model.ChannelNumber}, Layer#{model.LayerNumber}";

        public LayerGroupPartition Parse(ILayerModelLayout model, IInputChannel channel)
        {
            // All =========================================

            var instance = new LayerGroupPartition(channel, model)
            {
                Name = NextName(nameof(LayerGroupPartition), model)
            }; 
            
            var picker = new EntityPickerProvider(model.NonEqCurveEntities);
            instance.Gain = picker.FetchOne<InputGain>();
            instance.DelayTime = picker.FetchOne<InputDelayTime>();
            instance.Mute = picker.FetchOne<InputMute>();

            // Hishelf  =======================================

            picker = new EntityPickerProvider(model.EqCurveParameters.OfType<FirHighShelfEqParameters>().Single().Values);
            // The preceding Single throws InvalidOperationException unless the layout has exactly
            // one FirHighShelfEqParameters.
            instance.HighShelf = new HighShelfPartition(channel, model)
            {
                Name = NextName(nameof(HighShelfPartition), model),
                Gain = picker.FetchOne<EqHighShelfFirGainInput>(),
                Frequency = picker.FetchOne<EqHighShelfFirFrequencyInput>()
            };

            //  Bell =======================================

            var bellParams = model.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList();
            var bells = new System.Collections.Generic.List<BellPartition>();
           
            // Bells are sorted by Index and each keeps the Index of its parameter set, so gaps or
            // counts other than six are carried through; an empty set yields an empty list.
            foreach (var item in bellParams)
            {
                picker = new EntityPickerProvider(item.Values);
                bells.Add(new BellPartition(channel, model)
                {
                    Name = NextName(nameof(BellPartition), model),
                    Index = item.Index,
                    Gain = picker.FetchOne<BellGainInput>(),
                    Frequency = picker.FetchOne<BellFrequencyInput>(),
                    Width = picker.FetchOne<BellWidthInput>()
                });
            }
            instance.Bells = bells;



            //  LowShelf =======================================

            var lowParams = model.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index).ToList();
            var lowShelfs = new System.Collections.Generic.List<LowShelfPartition>();
            // Same pattern as the bells, with slope in place of width.
            foreach (var item in lowParams)
            {
                picker = new EntityPickerProvider(item.Values);
                lowShelfs.Add(new LowShelfPartition(channel, model)
                {
                    Name = NextName(nameof(LowShelfPartition), model),
                    Index = item.Index,
                    Gain = picker.FetchOne<EqLowShelfGainInput>(),
                    Frequency = picker.FetchOne<EqLowShelfFrequencyInput>(),
                    Slope = picker.FetchOne<EqLowShelfSlopeInput>()
                });
            }
            instance.LowShelfs = lowShelfs;

            return instance;
        }

    }
}
