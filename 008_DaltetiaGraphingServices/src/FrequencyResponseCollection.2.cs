/*
 * Holds one FrequencyResponseItem for each point of a ResponseFreqRangeCollection, so Count
 * includes the extra half-sample-rate point that range appends. Responses are written in dB by
 * Initialize, Flatten, Evaluate or a restored memento. Each of these raises Altered after writing.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Graphing.Services
{
    [DebuggerDisplay("{_name}")]
    public sealed class FrequencyResponseCollection : ReadOnlyCollection<FrequencyResponseItem>
    {
        public event EventHandler Altered;

        private readonly ResponseCalculator _calculator;
        private readonly string _name;

        public string Name
        {
            get { return _name; }
        }

        public FrequencyResponseCollection(string name, ResponseFreqRangeCollection range)
            : base(range.Select(pole => new FrequencyResponseItem(pole)).ToList())
        {
            _name = name;
            _calculator = new ResponseCalculator();
        }

        public void Initialize(System.Collections.Generic.IEnumerable<double> responses)
        {
            var newResult = responses.ToList();

            // Exactly one value per item is required; any other count throws before anything
            // changes.
            if (!(newResult.Count == Count)) throw new InvalidOperationException();

            // Zip is lazy, so the ToList is what runs the assignments, in item order.
            var l = newResult.Zip(this, (r, state) => state.Response = r).ToList();

            OnRaiseAltered();
        }

        public void Flatten()
        {
            this.ToList().ForEach(i => i.Response = 0);
            OnRaiseAltered();
        }

        public IMemento CreateMemento()
        {
            return new FrequencyResponseCollectionMemento(this);
        }

        public void Evaluate(Biquad[] cofficients)
        {
            foreach (var i in this)
            {
                // Each coefficient bank is evaluated as a cascade at the point's precomputed
                // angles.
                i.Response = _calculator.Magnitude(cofficients, i.TwoPoleBiquad);
            }

            OnRaiseAltered();
        }

        public void Evaluate(Biquad[] cofficients, double gain)
        {
            foreach (var i in this)
            {
                // The gain in dB is added after the cascade's magnitude has been clamped, so the
                // result can go past ±1000.
                i.Response = gain + _calculator.Magnitude(cofficients, i.TwoPoleBiquad);
            }

            OnRaiseAltered();
        }

        internal void OnRaiseAltered()
        {
            if (Altered != null)
                Altered(this, EventArgs.Empty);
        }
    }
}
