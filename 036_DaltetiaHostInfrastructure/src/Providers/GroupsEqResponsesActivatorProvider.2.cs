/*
 * Wires every group's EQ curve parameters to frequency-response collections once, as a single
 * shared MEF part. Activate clones the configured response range, then for each group activates
 * its one FIR high shelf, each low shelf and each bell curve. Each curve gets its own cloned
 * range, its own coefficient calculator and its own response collection. The responses are
 * gathered in that order, assigned to the group, and subscribed to its summed response.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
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

    public void Activate()
    {
      if (_activated)
      {
        return;
      }
      // Kept as a template: each curve activation clones it again, so no two curves share one
      // range instance.
      _bellCurvesRange = (ResponseFreqRangeCollection)_config.EqResponseRange.Clone();
      _shelfFilterFactory = new ShelfFilterCofficientsCalculatorFactory();

      foreach(var g in _groupsSupervisor.Groups.Select(i => i.Value))
      {
        var responses = new List<FrequencyResponseCollection>();
        // Single throws unless the group holds exactly one FIR high-shelf parameter set.
        var firShelfHigh = g.CurveParams.OfType<GroupHighShelfFirCurveParams>().Single();
        Activate(firShelfHigh, g);
        responses.Add(firShelfHigh.FrequencyResponse);

        var lowShelves = g.CurveParams.OfType<GroupLowShelfCurveParams>();

        foreach (var shelf in lowShelves)
        {
          Activate(shelf, g);
          responses.Add(shelf.FrequencyResponse);
        }
        var bellCurves = g.CurveParams.OfType<GroupBellCurveParams>();

        foreach (var bellCurve in bellCurves)
        {
          Activate(bellCurve, g);
          responses.Add(bellCurve.FrequencyResponse);
        }

        g.FrequencyResponses = responses;
        // The summed response subscribes to the list of per-curve responses built above.
        g.SummedFrequencyResponse.Subscribe(responses);
      }

      // Set only after every group succeeds; if an exception escapes mid-loop, the next call
      // starts over, including groups already activated.
      _activated = true;
    }

    [ImportingConstructor]
    public GroupsEqResponsesActivatorProvider(GroupsSupervisorProvider groupsSupervisor, SharedCurveGraphingConfiguration config)
    {
      _config = config;
      _groupsSupervisor = groupsSupervisor;
    }

    #region Activation methods
    private bool _activated;
    private SharedCurveGraphingConfiguration _config;

    /// <summary>
    /// Each bell curve gets a new calculator and a range copy, then its parameters compute an
    /// initial response.
    /// </summary>
    internal void Activate(GroupBellCurveParams parameter, GroupModel group)
    {
      var coeffCalc = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());
      var freqRange = (ResponseFreqRangeCollection)_bellCurvesRange.Clone();
      var response = new FrequencyResponseCollection($"Group {group.GroupNumber} Bell {parameter.Title}", freqRange);
      parameter.Activate(freqRange, response, coeffCalc);
    }

    internal void Activate(GroupLowShelfCurveParams parameter, GroupModel group)
    {
      // The shelf calculators come from the factory created in Activate, so these overloads need
      // the public Activate to have run first.
      var coeffCalc = _shelfFilterFactory.CreateLowShelf(false, new BiquadConformalMapFactory());
      var freqRange = (ResponseFreqRangeCollection)_bellCurvesRange.Clone();
      var response = new FrequencyResponseCollection($"Group {group.GroupNumber} Low Shelf {parameter.Title}", freqRange);
      parameter.Activate(freqRange, response, coeffCalc);
    }

    internal void Activate(GroupHighShelfFirCurveParams parameter, GroupModel group)
    {
      var coeffCalc = _shelfFilterFactory.CreateHighShelf(false, new BiquadConformalMapFactory());
      var freqRange = (ResponseFreqRangeCollection)_bellCurvesRange.Clone();
      var response = new FrequencyResponseCollection($"Group {group.GroupNumber} FirHighShelf", freqRange);
      parameter.Activate(freqRange, response, coeffCalc);
    }
    #endregion
  }
}
