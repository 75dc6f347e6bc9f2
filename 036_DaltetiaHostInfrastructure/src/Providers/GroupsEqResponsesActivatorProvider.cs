/*
 * Connects every group's EQ curve parameters to response calculation, once per shared instance.
 * Activate clones the configured response range, then for each group activates its single high
 * shelf, its low shelves and its bells, each with its own calculator, its own copy of the range
 * and a named FrequencyResponseCollection. The collected responses are stored on the group and the
 * group's summed response subscribes to them. Only groups held by the supervisor at the first call
 * are activated.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.IO;
using Daltetia.Graphing.Services;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(GroupsEqResponsesActivatorProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GroupsEqResponsesActivatorProvider
    {
        private ResponseFreqRangeCollection _bellCurvesRange;

        private ShelfFilterCofficientsCalculatorFactory _shelfFilterFactory;

        private GroupsSupervisorProvider _groupsSupervisor;

        private bool _activated;

        private SharedCurveGraphingConfiguration _config;

        /// <summary>
        /// Activation is performed once
        /// </summary>
        public void Activate()
        {
            // Later calls return at once. The flag is set only after every group is done, so a
            // call that throws part way leaves it false and the next call starts over with all
            // groups.
            if (_activated)
                return;

            // Cloned once here and cloned again per curve, so no curve shares its range object
            // with the configuration or with another curve.
            _bellCurvesRange = (ResponseFreqRangeCollection)_config.EqResponseRange.Clone();
            _shelfFilterFactory = new ShelfFilterCofficientsCalculatorFactory();

            foreach (var group in _groupsSupervisor.Groups.Select(i => i.Value))
            {
                var responses = new List<FrequencyResponseCollection>();

                // Single throws InvalidOperationException unless the group has exactly one high
                // shelf.
                var hsf = group.CurveParams.OfType<GroupHighShelfFirCurveParams>().Single();
                Activate(hsf, group);
                responses.Add(hsf.FrequencyResponse);

                var lowshelves = group.CurveParams.OfType<GroupLowShelfCurveParams>();
                foreach (var lowshelf in lowshelves)
                {
                    Activate(lowshelf, group);
                    responses.Add(lowshelf.FrequencyResponse);
                }

                var bells = group.CurveParams.OfType<GroupBellCurveParams>();
                foreach (var bell in bells)
                {
                    Activate(bell, group);
                    responses.Add(bell.FrequencyResponse);
                }

                // List order is high shelf, low shelves, then bells.
                group.FrequencyResponses = responses;
                group.SummedFrequencyResponse.Subscribe(responses);
            }

            _activated = true;
        }

        [ImportingConstructor]
        public GroupsEqResponsesActivatorProvider(GroupsSupervisorProvider groupsSupervisor, SharedCurveGraphingConfiguration config)
        {
            _config = config;
            _groupsSupervisor = groupsSupervisor;
        }

        internal void Activate(GroupBellCurveParams parameter, GroupModel group)
        {
            // Each bell gets its own calculator instance.
            var coeffCalc = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());
            var freqRange = (ResponseFreqRangeCollection)_bellCurvesRange.Clone();
            // Name example: group 3 with bell Title "2" gives "Group 3 Bell 2".
            var freqResponse = new FrequencyResponseCollection(string.Format("Group {0} Bell {1}", group.GroupNumber, parameter.Title), freqRange);
            parameter.Activate(freqRange, freqResponse, coeffCalc);
        }

        internal void Activate(GroupLowShelfCurveParams parameter, GroupModel group)
        {
            // _shelfFilterFactory and _bellCurvesRange are set by the parameterless Activate,
            // which must have run before this overload.
            var coeffCalc = _shelfFilterFactory.CreateLowShelf(false, new BiquadConformalMapFactory());
            var freqRange = (ResponseFreqRangeCollection)_bellCurvesRange.Clone();
            var freqResponse = new FrequencyResponseCollection(string.Format("Group {0} Low Shelf {1}", group.GroupNumber, parameter.Title), freqRange);
            parameter.Activate(freqRange, freqResponse, coeffCalc);
        }

        internal void Activate(GroupHighShelfFirCurveParams parameter, GroupModel group)
        {
            var coeffCalc = _shelfFilterFactory.CreateHighShelf(false, new BiquadConformalMapFactory());
            var freqRange = (ResponseFreqRangeCollection)_bellCurvesRange.Clone();
            var freqResponse = new FrequencyResponseCollection(string.Format("Group {0} FirHighShelf", group.GroupNumber), freqRange);
            parameter.Activate(freqRange, freqResponse, coeffCalc);
        }
    }
}
