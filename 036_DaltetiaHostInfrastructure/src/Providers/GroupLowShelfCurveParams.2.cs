/*
 * Holds the frequency, gain and slope of one group's low-shelf curve, each in a ValueSynchroniser
 * that writes its value into every attached input object. Add and Remove attach or detach a
 * partition's three inputs together. Before Activate, Eval does nothing, so setters only store
 * values and raise their events. After Activate, every real change recomputes biquad coefficients
 * and redraws FrequencyResponse on the WPF dispatcher before the matching changed event fires.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Math;

namespace Daltetia.Host.Infrastructure.Providers
{
  public sealed class GroupLowShelfCurveParams : GroupCurveParamsBase
  {
    private ValueSynchroniser<EqLowShelfFrequencyInput, double> _frequency;
    private ValueSynchroniser<EqLowShelfGainInput, double> _gain;
    private ValueSynchroniser<EqLowShelfSlopeInput, double> _slope;
    /// <summary>
    /// Starts as an empty action from the constructor and is replaced by Activate, so value changes
    /// redraw the response only after activation.
    /// </summary>
    public Action Eval;
    private ResponseFreqRangeCollection _freqRange;

    private IFilterCofficientsCalculator _coeffCalc;
    public event EventHandler FrequencyChanged;
    /// <summary>
    /// Get the master parameter value
    /// </summary>
    public double Frequency
    {
      get
      {
        return _frequency.Value;
      }
      set
      {
        // Equal values are ignored by exact double comparison, so setting the current value
        // neither recomputes nor raises FrequencyChanged.
        if (_frequency.Value != value)
        {
          _frequency.Value = value;
          Eval();
          FrequencyChanged?.Invoke(this, new EventArgs());
        }
      }
    }

    public event EventHandler SlopeChanged;
    /// <summary>
    /// Get the master parameter value
    /// </summary>
    public double Slope
    {
      get
      {
        return _slope.Value;
      }
      set
      {
        if (_slope.Value != value)
        {
          _slope.Value = value;
          Eval();
          SlopeChanged?.Invoke(this, new EventArgs());
        }
      }
    }

    public event EventHandler GainChanged;
    /// <summary>
    /// Get the master parameter value
    /// </summary>
    public double Gain
    {
      get
      {
        return _gain.Value;
      }
      set
      {
        if (_gain.Value != value)
        {
          _gain.Value = value;
          Eval();
          GainChanged?.Invoke(this, new EventArgs());
        }
      }
    }

    public FrequencyResponseCollection FrequencyResponse { get; private set; }

    public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; internal set; }

    public IReadOnlyList<IQuantisedItem> SlopeQuantisedValues { get; internal set; }

    public IReadOnlyList<IQuantisedItem> FrequencyQuantisedValues { get; internal set; }

    public IDoubleFilterPolicy FrequencyValueFilter { get; internal set; }

    public IDoubleFilterPolicy GainValueFilter { get; internal set; }

    public IDoubleFilterPolicy SlopeValueFilter { get; internal set; }
    /// <summary>
    /// Get zero-based group order
    /// </summary>
    public int GroupNumber { get; }
    /// <summary>
    /// Get the prametes user defined label
    /// </summary>
    public string Label { get; }


    internal GroupLowShelfCurveParams(int groupNumber,
      string label)
    {
      GroupNumber = groupNumber;
      Label = label;
      // The delegate tells the synchroniser how to apply a value, by writing it to an input's
      // Value property.
      _frequency = new ValueSynchroniser<EqLowShelfFrequencyInput, double>((o, v) => o.Value = v)
      {
        Label = string.Format("Low Shelf Param {0} freq - Group {1}", Index, groupNumber)
      };
      _gain = new ValueSynchroniser<EqLowShelfGainInput, double>((o, v) => o.Value = v)
      {
        Label = string.Format("Low Shelf Param {0} gain - Group {1}", Index, groupNumber)
      };

      _slope = new ValueSynchroniser<EqLowShelfSlopeInput, double>((o, v) => o.Value = v)
      {
        Label = string.Format("Low Shelf Param {0} slope - Group {1}", Index, groupNumber)
      };

      Eval= () =>
      {
      };
    }

    /// <summary>
    /// Fields must be stored before ComputeResponse, which reads all three; the first response is
    /// drawn here, and only then does Eval start recomputing.
    /// </summary>
    internal void Activate(ResponseFreqRangeCollection freqRange, FrequencyResponseCollection frequencyResponse,
        IFilterCofficientsCalculator coeffCalc)
    {
      _freqRange = freqRange;
      _coeffCalc = coeffCalc;
      FrequencyResponse = frequencyResponse;
      ComputeResponse();

      Eval = () =>
      {
        ComputeResponse();
      };
    }

    private void ComputeResponse()
    {
      if (_frequency.IsEmpty)
      {
        // With no frequency input attached there is nothing to evaluate, so the curve is drawn
        // flat instead.
        System.Windows.Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Flatten());
      }
      else
      {

        // The calculator receives the Frequency of the entry found in the range collection rather
        // than the raw requested value.
        var f = _freqRange.FindAfterOrDefault(_frequency.Value);

        Biquad[] c = _coeffCalc.Calc(f.Frequency, _gain.Value,
            _slope.Value);
        // Dispatcher.Invoke blocks until the UI thread has updated the response collection.
        System.Windows.Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Evaluate(c));
      }
    }

    internal void Remove(LowShelfPartition partition)
    {
      _gain.Remove(partition.Gain);
      _frequency.Remove(partition.Frequency);
      _slope.Remove(partition.Slope);

      // Only the gain synchroniser is checked; once it has no inputs left, the curve is flattened,
      // and with no current Application the flatten is skipped.
      if (_gain.IsEmpty)
      {
        System.Windows.Application.Current?.Dispatcher.Invoke(() => FrequencyResponse.Flatten());
      }
    }

    internal void Add(LowShelfPartition partition)
    {
      // Emptiness is read before adding, so the events and Eval run only when the first partition
      // arrives; later partitions join silently.
      bool isEmpty = _gain.IsEmpty;
      _gain.Add(partition.Gain);
      _frequency.Add(partition.Frequency);
      _slope.Add(partition.Slope);

      if (isEmpty)
      {
        GainChanged?.Invoke(this, new EventArgs());
        FrequencyChanged?.Invoke(this, new EventArgs());

        SlopeChanged?.Invoke(this, new EventArgs());
        Eval();
      }
    }
  }
}
