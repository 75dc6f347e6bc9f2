/*
 * Builds the EQ curve parameter objects of one group from a layer layout: two low shelves, six
 * bells and one FIR high shelf, in that order. Each band gets quantised value lists for its
 * inputs, fetched by input type from that band's values, and a filter policy built from each list
 * by a ValueFilterPolicyFactoryProvider export. Each overload creates one export, uses it for all
 * its bands and disposes it before returning. The objects returned have no owner bound and are not
 * activated.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed class GroupCurveParamsFactory
    {
        private ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;

        public GroupCurveParamsFactory(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory)
        {
            _filterPolicyFactory = filterPolicyFactory;
        }

        public List<GroupCurveParamsBase> Create(int groupNumber, ILayerModelLayout layout)
        {
            var eqCurves = new List<GroupCurveParamsBase>();
            // Sorting by Index matters: the overloads read source[i] by position, so element i
            // must be the band whose Index is i.
            var low = Create(groupNumber, layout.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index).ToList());
            eqCurves.AddRange(low);
            var bell = Create(groupNumber, layout.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList());
            eqCurves.AddRange(bell);
            // First throws InvalidOperationException when the layout holds no FIR high-shelf
            // parameters; any extra ones are ignored.
            var fir = Create(groupNumber, layout.EqCurveParameters.OfType<FirHighShelfEqParameters>().First());
            eqCurves.Add(fir);
            return eqCurves;
        }

        internal GroupBellCurveParams[] Create(int groupNumber, List<BellEqParameters> source)
        {
            const int bellCount = 6;
            // Each First call throws InvalidOperationException if the source lacks a band with
            // that Index, so indices 0 to 5 must all be present.
            var bells = new[] {
                    new GroupBellCurveParams(groupNumber, Properties.Resource.BellCurveName,
                    source.First(i => i.Index == 0)) {Title = "1", Index = 0},
                    new GroupBellCurveParams(groupNumber, Properties.Resource.BellCurveName,
                    source.First(i => i.Index == 1)) {Title = "2", Index = 1},
                    new GroupBellCurveParams(groupNumber, Properties.Resource.BellCurveName,
                    source.First(i => i.Index == 2)) {Title = "3", Index = 2},
                    new GroupBellCurveParams(groupNumber, Properties.Resource.BellCurveName,
                    source.First(i => i.Index == 3)) {Title = "4", Index = 3},
                    new GroupBellCurveParams(groupNumber, Properties.Resource.BellCurveName,
                    source.First(i => i.Index == 4)) {Title = "5", Index = 4},
                    new GroupBellCurveParams(groupNumber, Properties.Resource.BellCurveName,
                    source.First(i => i.Index == 5)) {Title = "6", Index = 5}
                };
            // One export serves all six bells and is disposed after the loop.
            var exportProvider = _filterPolicyFactory.CreateExport();

            for (var i = 0; i < bellCount; i++)
            {
                var bell = bells[i];
                // FetchOne picks the input of the given type from this band's values; its
                // quantised list is stored on the band and also passed to Create to build that
                // input's filter policy, which the band's setter applies.
                var values = new EntityPickerProvider(source[i].Values);

                bell.WidthQuantisedValues = values.FetchOne<BellWidthInput>().QuantisedValues;
                bell.WidthValueFilter = exportProvider.Value.Create(bell.WidthQuantisedValues);

                bell.GainQuantisedValues = values.FetchOne<BellGainInput>().QuantisedValues;
                bell.GainValueFilter = exportProvider.Value.Create(bell.GainQuantisedValues);

                bell.FrequencyQuantisedValues = values.FetchOne<BellFrequencyInput>().QuantisedValues;
                bell.FrequencyValueFilter = exportProvider.Value.Create(bell.FrequencyQuantisedValues);
            }

            exportProvider.Dispose();
            return bells;
        }

        internal GroupLowShelfCurveParams[] Create(int groupNumber, List<LowShelfEqParameters> source)
        {
            const int lowshelfCount = 2;
            // Source must hold at least two items ordered by Index, since source[i] is read by
            // position in the loop below.
            var lowshelves = new[] {
                    new GroupLowShelfCurveParams(groupNumber, Properties.Resource.LowShelfCurve1Name)
                                { Title = Properties.Resource.LowShelfCurve1ShortName, Index = 0 },
                    new GroupLowShelfCurveParams(groupNumber, Properties.Resource.LowShelfCurve2Name)
                                { Title = Properties.Resource.LowShelfCurve2ShortName, Index = 1 }
                };
            var exportProvider = _filterPolicyFactory.CreateExport();

            for (var i = 0; i < lowshelfCount; i++)
            {
                var lowshelf = lowshelves[i];
                var values = new EntityPickerProvider(source[i].Values);

                lowshelf.SlopeQuantisedValues = values.FetchOne<EqLowShelfSlopeInput>().QuantisedValues;
                lowshelf.SlopeValueFilter = exportProvider.Value.Create(lowshelf.SlopeQuantisedValues);

                lowshelf.GainQuantisedValues = values.FetchOne<EqLowShelfGainInput>().QuantisedValues;
                lowshelf.GainValueFilter = exportProvider.Value.Create(lowshelf.GainQuantisedValues);

                lowshelf.FrequencyQuantisedValues = values.FetchOne<EqLowShelfFrequencyInput>().QuantisedValues;
                lowshelf.FrequencyValueFilter = exportProvider.Value.Create(lowshelf.FrequencyQuantisedValues);
            }

            exportProvider.Dispose();
            return lowshelves;
        }

        internal GroupHighShelfFirCurveParams Create(int groupNumber, FirHighShelfEqParameters parameters)
        {
            // Both policies are built before the export is disposed; the high shelf is constructed
            // afterwards and receives the lists and policies through its internal setters.
            var exportProvider = _filterPolicyFactory.CreateExport();
            var values = new EntityPickerProvider(parameters.Values);

            var frequencyQuantisedValues = values.FetchOne<EqHighShelfFirFrequencyInput>().QuantisedValues;
            var gainQuantisedValues = values.FetchOne<EqHighShelfFirGainInput>().QuantisedValues;
            var gainFilterPolicy = exportProvider.Value.Create(gainQuantisedValues);
            var freqFilterPolicy = exportProvider.Value.Create(frequencyQuantisedValues);
            exportProvider.Dispose();

            // Index is 0 because the factory makes one high shelf per group.
            var hsf = new GroupHighShelfFirCurveParams(groupNumber, Properties.Resource.FIRHighShelfCurveName)
            {
                Title = Properties.Resource.FIRHighShelfCurveShortName,
                Index = 0,
            };
            hsf.GainQuantisedValues = gainQuantisedValues;
            hsf.GainFilterPolicy = gainFilterPolicy;
            hsf.FrequencyQuantisedValues = frequencyQuantisedValues;
            hsf.FreqFilterPolicy = freqFilterPolicy;
            return hsf;
        }
    }
}
