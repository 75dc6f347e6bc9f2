/*
 * Holds the gain, frequency and width of one bell curve in a group. Each value is kept by a
 * ValueSynchroniser that gathers the matching entities of every BellPartition passed to Add and
 * drops them on Remove. Property setters pass the value through a filter policy, ignore unchanged
 * results, write it through the synchroniser, call Eval and raise the matching change event. Eval
 * does nothing until Activate supplies the frequency range, response collection and coefficient
 * calculator. From then on, each change recomputes the frequency response on the WPF dispatcher.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using System.Windows;
using System.ComponentModel.Composition;
using System;
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Providers 
{
    public sealed class GroupBellCurveParams : GroupCurveParamsBase
     {
        /// <summary>
        /// Starts as a no-op so that setters and Add work before Activate, while FrequencyResponse
        /// and the calculator are still unset; Activate replaces it with ComputeResponse.
        /// </summary>
        public Action Eval = ()=> {  };

        private ValueSynchroniser<BellFrequencyInput, double> _frequency;

        private ValueSynchroniser<BellGainInput, double> _gain;

        private ValueSynchroniser<BellWidthInput, double> _width;

        private ResponseFreqRangeCollection _freqRange;

        private BellFilterCofficientsCalculator _coeffCalc;

        
        public event EventHandler FrequencyChanged;
        public double Frequency
        {
            get => _frequency.Value;
            set
            {
                // Needs FrequencyValueFilter to be assigned first, which GroupCurveParamsFactory
                // does. The equality check runs on the filtered value, so an input that filters to
                // the current value raises no event; the other two setters follow the same
                // pattern.
                double inValue = FrequencyValueFilter.Parse(value);
                if (_frequency.Value == inValue)
                    return;
                _frequency.Value = inValue;
                this.Eval();
                this.FrequencyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        public event EventHandler WidthChanged;
        public double Width
        {
            get => _width.Value;
            set
            {
                double inValue = WidthValueFilter.Parse(value);
                if (_width.Value == inValue)
                    return;
                _width.Value = inValue;
                this.Eval();
                this.WidthChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        

        public event EventHandler GainChanged;
        public double Gain
        {
            get => _gain.Value;
            set
            {
                var inValue = GainValueFilter.Parse(value);
                if (_gain.Value == inValue)
                    return;
                _gain.Value = inValue;
                this.Eval();
                this.GainChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Captures emptiness before adding, so only the first partition to join raises all three
        /// change events and re-evaluates; later partitions join without notification.
        /// </summary>
        internal void Add(BellPartition source)
        {
            bool isEmpty = _gain.IsEmpty;

            _gain.Add(source.Gain);
            _frequency.Add(source.Frequency);
            _width.Add(source.Width);

            if (isEmpty)
            {
                this.GainChanged?.Invoke(this, EventArgs.Empty);
                this.FrequencyChanged?.Invoke(this, EventArgs.Empty);
                this.WidthChanged?.Invoke(this, EventArgs.Empty);
                this.Eval();
            }
        }

        internal void Remove(BellPartition source)
        {
            _gain.Remove(source.Gain);
            _frequency.Remove(source.Frequency);
            _width.Remove(source.Width);

            // Once the last partition is gone the curve is drawn flat; the null-conditional skips
            // this when no WPF Application exists.
            if (_gain.IsEmpty)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() => this.FrequencyResponse.Flatten());
            }
        }

        public FrequencyResponseCollection FrequencyResponse { get; private set; }

        public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; internal set; } 

        public IReadOnlyList<IQuantisedItem> WidthQuantisedValues { get; internal set; } 

        public IReadOnlyList<IQuantisedItem> FrequencyQuantisedValues { get; internal set; }


        
        internal void Activate(ResponseFreqRangeCollection freqRange, FrequencyResponseCollection frequencyResponse, BellFilterCofficientsCalculator coeffCalc)
        {
            

            _freqRange = freqRange;
            _coeffCalc = coeffCalc;
            this.FrequencyResponse = frequencyResponse;

            // Draws the response once for the current values, then hooks ComputeResponse into Eval
            // so later changes redraw it.
            this.ComputeResponse();

            this.Eval = this.ComputeResponse;
        }

        private void ComputeResponse()
        {
            // Emptiness is judged by the gain synchroniser alone; with no partitions the response
            // is flattened instead of computed.
            if (_gain.IsEmpty)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => this.FrequencyResponse.Flatten());
                return;
            }
            // Calculates coefficients from the range item found for the current frequency rather
            // than the raw frequency. It then evaluates the collection on the dispatcher thread,
            // and Invoke blocks until that delegate finishes.
            var item = _freqRange.FindAfterOrDefault(_frequency.Value);
            var coefficients = _coeffCalc.Calc(item.Frequency, _gain.Value, _width.Value);
            System.Windows.Application.Current.Dispatcher.Invoke(() => this.FrequencyResponse.Evaluate(coefficients));
        }

        #region Filter policy

        public IDoubleFilterPolicy WidthValueFilter { get; internal set; }
        public IDoubleFilterPolicy GainValueFilter { get; internal set; }
        public IDoubleFilterPolicy FrequencyValueFilter { get; internal set; }

        #endregion


        public GroupBellCurveParams(int groupNumber, string label, BellEqParameters param)
        {
            _frequency = new ValueSynchroniser<BellFrequencyInput, double>((o, v) => o.Value = v)
            { Label = $"Bell curve {this.Index} frequency - Group {groupNumber}" };
            _gain = new ValueSynchroniser<BellGainInput, double>((o, v) => o.Value = v)
            { Label = $"Bell curve {this.Index} gain - Group {groupNumber}" };
            _width = new ValueSynchroniser<BellWidthInput, double>((o, v) => o.Value = v)
            { Label = $"Bell curve {this.Index} width - Group {groupNumber}" };
        }

    }
    
}
