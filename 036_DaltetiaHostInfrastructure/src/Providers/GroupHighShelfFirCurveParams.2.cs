/*
 * Holds the gain and frequency of a group's FIR high-shelf curve, each kept by a ValueSynchroniser
 * that gathers the matching entities of every HighShelfPartition passed to Add. Setters ignore
 * unchanged values, write through, call Eval and raise the change event. Unlike the bell curve,
 * they apply no filter policy; the policies are only exposed as properties. Eval is a no-op until
 * Activate, after which each change recomputes the frequency response on the WPF dispatcher.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using System.Windows;
using System;
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Holds values for EqHighShelfFirGainInput
    /// </summary>
    public sealed class GroupHighShelfFirCurveParams : GroupCurveParamsBase
    {
        private ValueSynchroniser<EqHighShelfFirGainInput, double> _gain;

        private Action Eval;

        public event EventHandler FrequencyChanged;

        private ResponseFreqRangeCollection _freqRange;

        private IFilterCofficientsCalculator _coeffCalc;
        
        private ValueSynchroniser<EqHighShelfFirFrequencyInput, double> _frequency;

        public double Frequency
        {
            get => _frequency.Value;
            set
            {
                // Compares and stores the raw value; callers that want quantised values apply
                // FreqFilterPolicy themselves.
                if (_frequency.Value == value)
                    return;
                _frequency.Value = value;
                this.Eval();
                this.FrequencyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        public event EventHandler GainChanged;
        public double Gain
        {
            get => _gain.Value;
            set
            {
                if (_gain.Value == value)
                    return;
                _gain.Value = value;
                this.Eval();
                this.GainChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; internal set; }

        public IDoubleFilterPolicy GainFilterPolicy { get; internal set; }
        
       
        public IReadOnlyList<IQuantisedItem> FrequencyQuantisedValues { get; internal set; }
        
        public IDoubleFilterPolicy FreqFilterPolicy { get; internal set; }


        public GroupHighShelfFirCurveParams(int groupNumber, string label)
        {
            _frequency = new ValueSynchroniser<EqHighShelfFirFrequencyInput, double>((o, v) => o.Value = v)
            { Label = $"High Shelf curve - frequency - Group {groupNumber}" };
            
            _gain = new ValueSynchroniser<EqHighShelfFirGainInput, double>((o, v) => o.Value = v)
            { Label = $"High Shelf curve {this.Index} gain - Group {groupNumber}" };
            
            // Set here rather than in a field initializer; the no-op lets setters and Add run
            // before Activate assigns FrequencyResponse.
            this.Eval = () => { };
            
        }



        public FrequencyResponseCollection FrequencyResponse { get; private set; }

        internal void Add(HighShelfPartition partition)
        {
            // Only the move from no partitions to one raises both change events and re-evaluates.
            var reset = _gain.IsEmpty;

            _gain.Add(partition.Gain);
            _frequency.Add(partition.Frequency);

            if (reset)
            {
                this.GainChanged?.Invoke(this, EventArgs.Empty);
                this.FrequencyChanged?.Invoke(this, EventArgs.Empty);
                this.Eval();
            }
        }

        internal void Remove(HighShelfPartition partition)
        {
            _gain.Remove(partition.Gain);
            _frequency.Remove(partition.Frequency);

            // Removal tests gain emptiness and flattens the curve; the null-conditional skips this
            // when no WPF Application exists.
            if (_gain.IsEmpty)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() => this.FrequencyResponse.Flatten());
            }
        }

        private void ComputeResponse()
        {
            

            // Tests the frequency synchroniser here, whereas Remove tests gain; Add and Remove
            // fill and empty both together.
            if (_frequency.IsEmpty)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => this.FrequencyResponse.Flatten());
                return;
            }
            var item = _freqRange.FindAfterOrDefault(_frequency.Value);
            // Passes a fixed 12 as the third calculator argument, where the bell curve passes its
            // width.
            var coefficients = _coeffCalc.Calc(item.Frequency, _gain.Value, 12);
            System.Windows.Application.Current.Dispatcher.Invoke(() => this.FrequencyResponse.Evaluate(coefficients));
        }

        internal void Activate(ResponseFreqRangeCollection freqRange, FrequencyResponseCollection frequencyResponse, IFilterCofficientsCalculator coeffCalc)
        {

            _freqRange = freqRange;
            _coeffCalc = coeffCalc;
            this.FrequencyResponse = frequencyResponse;

            // Draws once with the current values, then routes later changes through
            // ComputeResponse.
            this.ComputeResponse();

            this.Eval = this.ComputeResponse;
        }



    }
}
