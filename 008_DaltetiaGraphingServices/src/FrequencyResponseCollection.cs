/*
 * Holds one named response curve, with one item per point of a frequency range, each item carrying
 * its precomputed pole data. Callers fill the curve by evaluating a biquad bank, loading values or
 * flattening it. Each of these raises Altered once, after all items are updated. CreateMemento
 * captures the current values so they can be restored later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Graphing.Services {
  [DebuggerDisplay( "{_name}" )]
  public sealed class FrequencyResponseCollection : ReadOnlyCollection<FrequencyResponseItem> {
    readonly ResponseCalculator _calculator;
    readonly string _name;
    public event EventHandler Altered;
    public void Initialize(IEnumerable<double> responses) {
      var items = responses.ToList();
      // A load must supply exactly one value per point.
      if ( items.Count != Count )
        throw new InvalidOperationException();
      // Zip is lazy, so the trailing ToList is what makes the assignments actually run.
      items.Zip( this, ( r, state ) => state.Response = r ).ToList();
      OnRaiseAltered();
    }
    public void Flatten() {
      this.ToList().ForEach( i => i.Response = 0 );
      OnRaiseAltered();
    }
    public IMemento CreateMemento() {
      return new FrequencyResponseCollectionMemento( this );
    }
    public void Evaluate(Biquad[] cofficients) {
      foreach ( var f in this ) {
        // The value is the product of every biquad's response at this point, expressed in dB.
        f.Response = _calculator.Magnitude( cofficients, f.TwoPoleBiquad );
      }
      OnRaiseAltered();
    }
    public void Evaluate(Biquad[] cofficients, double gain) {
      foreach ( var f in this ) {
        // The gain is added in dB on top of the bank's magnitude.
        f.Response = gain + _calculator.Magnitude( cofficients, f.TwoPoleBiquad );
      }
      OnRaiseAltered();
    }
    internal void OnRaiseAltered() {
      Altered?.Invoke( this, EventArgs.Empty );
    }
    public string Name => _name;
    public FrequencyResponseCollection( string name, ResponseFreqRangeCollection range ) : base( range.Select( pole => new FrequencyResponseItem( pole ) ).ToList() ) {
      _name = name;
      _calculator = new ResponseCalculator();
    }

  }
}
