/*
 * Builds the curve parameter objects of one group from a layer layout: two low-shelf curves, then
 * six bell curves, then one FIR high-shelf curve. For each curve it fetches the quantised value
 * lists of the layout's input entities through EntityPickerProvider. Each list is wrapped in a
 * filter policy made by a ValueFilterPolicyFactoryProvider export, which is created per call and
 * disposed once its policies are made.
 */
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed class GroupCurveParamsFactory
    {
        ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
        public GroupCurveParamsFactory(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory)
        {
            _filterPolicyFactory = filterPolicyFactory;
        }
        /// <summary>
        /// The result order is low shelves, bells, high shelf. Each parameter group is sorted by
        /// Index so that position i in the list lines up with curve i in the overloads below.
        /// </summary>
        public List<GroupCurveParamsBase> Create(int groupNumber, ILayerModelLayout layout)
        {
            var list = new List<GroupCurveParamsBase>();

            list.AddRange(this.Create(groupNumber, layout.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index).ToList()));
            list.AddRange(this.Create(groupNumber, layout.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList()));
            // First throws InvalidOperationException when the layout has no
            // FirHighShelfEqParameters; any beyond the first are ignored.
            list.Add(this.Create(groupNumber, layout.EqCurveParameters.OfType<FirHighShelfEqParameters>().First()));
            return list;
        }

        internal GroupBellCurveParams[] Create(int groupNumber, List<BellEqParameters> source)
        {
            // Exactly six bells are built. First throws if any Index from 0 to 5 is absent, which
            // also guarantees the loop below has six entries to read.
            var bellCurves = new GroupBellCurveParams[]
{
                new GroupBellCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.BellCurveName, source.First(i => i.Index == 0)) { Title = "1", Index = 0 },
                new GroupBellCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.BellCurveName, source.First(i => i.Index == 1)) { Title = "2", Index = 1 },
                new GroupBellCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.BellCurveName, source.First(i => i.Index == 2)) { Title = "3", Index = 2 },
                new GroupBellCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.BellCurveName, source.First(i => i.Index == 3)) { Title = "4", Index = 3 },
                new GroupBellCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.BellCurveName, source.First(i => i.Index == 4)) { Title = "5", Index = 4 },
                new GroupBellCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.BellCurveName, source.First(i => i.Index == 5)) { Title = "6", Index = 5 }
            };

            var factory = _filterPolicyFactory.CreateExport();
            for (int i = 0; i < 6; i++)
            {
                var bell = bellCurves[i];
                // Reads values by list position, not by Index. This matches only because the
                // caller sorted by Index and indices 0 to 5 all exist, so source[2].Index is 2;
                // entries beyond the sixth are ignored.
                var picker = new EntityPickerProvider(source[i].Values);
                bell.WidthQuantisedValues = picker.FetchOne<BellWidthInput>().QuantisedValues;
                bell.WidthValueFilter = factory.Value.Create(bell.WidthQuantisedValues);
                bell.GainQuantisedValues = picker.FetchOne<BellGainInput>().QuantisedValues;
                bell.GainValueFilter = factory.Value.Create(bell.GainQuantisedValues);
                bell.FrequencyQuantisedValues = picker.FetchOne<BellFrequencyInput>().QuantisedValues;
                bell.FrequencyValueFilter = factory.Value.Create(bell.FrequencyQuantisedValues);
            }
            // Disposes the export after the loop; the policies already stored on each curve are
            // kept.
            factory.Dispose();

            return bellCurves;
        }

        internal GroupLowShelfCurveParams[] Create(int groupNumber, List<LowShelfEqParameters> source)
        {

            var lowShelfCurves = new GroupLowShelfCurveParams[]
            {
                new GroupLowShelfCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.LowShelfCurve1Name) { Title = Daltetia.Host.Infrastructure.Properties.Resource.LowShelfCurve1ShortName, Index = 0 },
                new GroupLowShelfCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.LowShelfCurve2Name) { Title = Daltetia.Host.Infrastructure.Properties.Resource.LowShelfCurve2ShortName, Index = 1 }
            };

            var factory = _filterPolicyFactory.CreateExport();
            // The two low shelves read source[0] and source[1] by position. A list with fewer than
            // two entries throws ArgumentOutOfRangeException, and unlike the bells no Index match
            // is checked.
            for (int i = 0; i < 2; i++)
            {
                var lowShelf = lowShelfCurves[i];
                var picker = new EntityPickerProvider(source[i].Values);

                lowShelf.SlopeQuantisedValues = picker.FetchOne<EqLowShelfSlopeInput>().QuantisedValues;
                lowShelf.SlopeValueFilter = factory.Value.Create(lowShelf.SlopeQuantisedValues);

                lowShelf.GainQuantisedValues = picker.FetchOne<EqLowShelfGainInput>().QuantisedValues;
                lowShelf.GainValueFilter = factory.Value.Create(lowShelf.GainQuantisedValues);

                lowShelf.FrequencyQuantisedValues = picker.FetchOne<EqLowShelfFrequencyInput>().QuantisedValues;
                lowShelf.FrequencyValueFilter = factory.Value.Create(lowShelf.FrequencyQuantisedValues);
            }

            factory.Dispose();

            return lowShelfCurves;
        }

        internal GroupHighShelfFirCurveParams Create(int groupNumber, FirHighShelfEqParameters parameters)
        {
            var factory = _filterPolicyFactory.CreateExport();
            var picker = new EntityPickerProvider(parameters.Values);
            var frequencies = picker.FetchOne<EqHighShelfFirFrequencyInput>().QuantisedValues;
            var gain = picker.FetchOne<EqHighShelfFirGainInput>().QuantisedValues;
            var gainPolicy = factory.Value.Create(gain);
            var freqPolicy = factory.Value.Create(frequencies);
            factory.Dispose();

            // The FIR high shelf is the sole curve of its kind, so its Index is fixed at 0. Its
            // policies are stored as GainFilterPolicy and FreqFilterPolicy, which its own setters
            // do not consult.
            return new GroupHighShelfFirCurveParams(groupNumber, Daltetia.Host.Infrastructure.Properties.Resource.FIRHighShelfCurveName)
            {
                Title = Daltetia.Host.Infrastructure.Properties.Resource.FIRHighShelfCurveShortName,
                Index = 0,
                GainQuantisedValues = gain,
                GainFilterPolicy = gainPolicy,
                FrequencyQuantisedValues = frequencies,
                FreqFilterPolicy= freqPolicy
            };
        }

    }
}
