/*
 * One point of a curve. The frequency and its log10 are copied from the pole at construction.
 * Response is rewritten only by the owning collection and its memento.
 */
using System.Diagnostics;

namespace Daltetia.Graphing.Services {
  [DebuggerDisplay( "F={Frequency,nq},  Log(F)={LogFrequency,nq},  R={Response,nq}" )]
  public sealed class FrequencyResponseItem {
    readonly double _logfrequency;
    readonly double _frequency;
    readonly TwoPoleBiquadItem _pole;
    public double Response {
      get;
      internal set;
    }
    public double Frequency => _frequency;
    public double LogFrequency => _logfrequency;
    internal TwoPoleBiquadItem TwoPoleBiquad => _pole;
    internal FrequencyResponseItem( TwoPoleBiquadItem pole ) {
      _pole = pole;
      _frequency = pole.Frequency;
      _logfrequency = pole.LogFrequency;
    }
  }
}
