/*
 * Builds four cascaded biquads for a high- or low-pass crossover. For each stage, _ausLookup
 * yields either the bypass marker or a byte whose high nibble picks an alignment and whose low
 * nibble indexes a coefficient table. The scaled table values fill an Splane, which becomes a
 * normalised quarter-sample-rate biquad; the conformal map then moves it to freq. Beyond the
 * frequency limits the bank is either bypassed (gain on stage 0 only) or, with isOffAtEnd, muted.
 */
using System;

namespace Daltetia.Graphing.Services {
  public sealed class XoverCoefficientsCalculator {
    readonly BiquadConformalMapFactory _bdqFactory;
    readonly uint[] _wBessCd1HiCoeffs;
    readonly uint[] _wBessCd1LoCoeffs;
    readonly uint[] _wBessCd0HiStopCoeffs;
    readonly uint[] _wBessCd0LoStopCoeffs;
    readonly uint[] _wButCd0Coeffs;
    readonly uint[] _wLrCd0Coeffs;
    readonly byte[,] _ausLookup;
    public const double MaxFilterFreq = 25000;
    public const double MinFilterFreq = 20;
    public const double HighPassMinimumOffFrequency = 20.2;
    const int NumFilters = 4;
    /// <summary>
    /// The tables hold integers scaled by this factor, so a stored 8000 becomes 1.0.
    /// </summary>
    const double ScoeffScale = 1.0 / 8000.0;
    const double RecipHcSqrd = 0.29313401;
    const byte Bypass = 0xff;
    const byte ButterworthAlignmentId = 0;
    const byte BesselAlignmentId = 16;
    const byte LrAlignmentId = 32;
    const byte HardmanAlignmentId = 48;
    /// <summary>
    /// The low nibble indexes a coefficient table. The high nibble, isolated by AlignmentIdMask, is
    /// compared with the alignment ids above.
    /// </summary>
    const byte LookupMask = 0x0f;
    const byte AlignmentIdMask = 0xf0;
    public Biquad[] Calc(XoverShape shape,bool isHighPass,bool isOffAtEnd, double freq, double gain) {
      var coeffBank = new Biquad[NumFilters];
      for ( var i = 0; i < coeffBank.Length; i++ ) { 
        // Array elements are variables, so Bypass changes the stored struct in place.
        coeffBank[i].Bypass();
      }
      for (var j = 0; j < NumFilters; j++) {
        // This runs before the limit checks, so every stage holds a biquad even when the code
        // below overwrites it.
        var doesItUseOneStage = CalcBztXoverCoeffs( coeffBank, shape, isHighPass, gain, j);
        // && binds tighter than ||, so this catches a low-pass at or above MaxFilterFreq or a
        // high-pass at or below MinFilterFreq, which pass everything. Only stage 0 keeps the gain:
        // 6 dB gives a0 ≈ 1.995 there and 1 in the other stages.
        if (!isHighPass  && freq >= MaxFilterFreq || isHighPass && freq <= MinFilterFreq ) {
          coeffBank[j].Bypass( j == 0 ? gain : 0 );
          continue;
        }
        // At the opposite end, every stage is muted, so the cascade reports the −1000 dB floor.
        if ( isOffAtEnd ) { 
          if ( ( !isHighPass && freq <= MinFilterFreq ) || ( isHighPass && freq >= MaxFilterFreq ) ) {
            coeffBank[j].Mute();
            continue;
            }
        }
        // A bypassed stage (1,0,0,0,0) maps to a numerator and denominator that are both 1 +
        // 2t·z^-1 + t²·z^-2, so it stays unity.
        coeffBank[j] = doesItUseOneStage ? _bdqFactory.CalcFirstOrder( coeffBank[j], freq ) : _bdqFactory.Calc( coeffBank[j], freq );
      }
      return coeffBank;
    }
    /// <summary>
    /// Fills coeffBank[stage] and returns whether that stage should be mapped as first order.
    /// </summary>
    bool CalcBztXoverCoeffs( Biquad[] coeffBank, XoverShape shape, bool isHiPass, double gain, int stage ) {
      var bq = new Biquad ();
      var lookup = _ausLookup[(int)shape, stage];
      if ( lookup == Bypass ) {
        bq.Bypass();
        coeffBank[stage] = bq;
        return false;
      }
      var oneStage = false;
      // The defaults are a denominator cd1 of 1 and a numerator of cn2 = 1; the low-pass branch
      // moves the numerator to cn0.
      var s = new Splane( 0, 1.0, 0, 0, 1.0 );
      if ( !isHiPass) {
        s.cn0 = 1;
        s.cn2 = 0;
      }
      // One-stage cases drop cd1, and for a high-pass the numerator moves to cn1.
      if ( shape == XoverShape.First || ( shape == XoverShape.Butterworth3 || shape == XoverShape.Bessel3 ) && stage == 1 || shape == XoverShape.LR2 ) {
        oneStage = true;
        s.cd1 = 0;
        if ( isHiPass ) { 
          s.cn1 = 1;
          s.cn2 = 0;
        }
      }
      var align = lookup & AlignmentIdMask;
      lookup &= LookupMask;
      // Any alignment id other than Bessel, Hardman or Butterworth reads the LR table.
      switch ( align ) {
      case BesselAlignmentId:
        if ( !isHiPass ) {
          s.cd0 = ScoeffScale * _wBessCd0HiStopCoeffs[lookup];
          s.cd1 = ScoeffScale * _wBessCd1HiCoeffs[lookup];
        } else {
          s.cd0 = ScoeffScale * _wBessCd0LoStopCoeffs[lookup];
          s.cd1 = ScoeffScale * _wBessCd1LoCoeffs[lookup];
          if ( lookup != 1 ) s.cn2 = s.cd1;
        }
        break;
      case HardmanAlignmentId:
        // Only stage 0 gets RecipHcSqrd in its numerator; later stages keep the defaults.
        if ( stage == 0 ) {
          if ( !isHiPass )
            s.cn2 = RecipHcSqrd;
          else
            s.cn0 = RecipHcSqrd;
        }
        s.cd0 = ScoeffScale * _wButCd0Coeffs[lookup];
        break;
      case ButterworthAlignmentId:
        s.cd0 = ScoeffScale * _wButCd0Coeffs[lookup];
        break;
      default:
        s.cd0 = ScoeffScale * _wLrCd0Coeffs[lookup];
        break;
      }
      // This is the divisor that makes the leading denominator term 1. For example, cd0 = cd1 = 1
      // with a low-pass cn0 = 1 gives 3. Then b1 = 0, b2 = 1, a0 = 1, a1 = 2, a2 = 1, which
      // Normalise turns into b2 = a0 = a2 = 1/3 and a1 = 2/3.
      var prodOfcd0InvVcSqrd = 1.0 + s.cd1 + s.cd0;
      bq.b1 = 2.0 - 2.0 * s.cd1;
      bq.b2 = -s.cd0 + 1.0 + s.cd1;
      bq.a0 = s.cn0 + s.cn2 + s.cn1;
      bq.a1 = 2.0 * s.cn0 - 2.0 * s.cn2;
      bq.a2 = -s.cn1 + s.cn0 + s.cn2;
      bq.Normalise( prodOfcd0InvVcSqrd );
      // The gain goes into stage 0's numerator only, so the cascade is scaled once.
      if ( stage == 0 ) {
        var linFilterGain = (System.Math.Pow(10.0, gain / 20.0));
        bq.a0 *= linFilterGain;
        bq.a1 *= linFilterGain;
        bq.a2 *= linFilterGain;
      }
      coeffBank[stage] = bq;
      return oneStage;
    }
    /// <summary>
    /// The coefficient tables are indexed by the low nibble. _ausLookup has one row per shape value
    /// and one column per stage (NumFilters).
    /// </summary>
    public XoverCoefficientsCalculator(BiquadConformalMapFactory factory) {
      _bdqFactory = factory;
      _wBessCd1HiCoeffs = new uint[] { 8000, 7626, 0, 9190, 7312 };
      _wBessCd1LoCoeffs = new uint[] { 8000, 8393, 0, 6964, 8753 };
      _wBessCd0HiStopCoeffs = new uint[] { 13856, 11303, 8548, 16428, 9495 };
      _wBessCd0LoStopCoeffs = new uint[] { 13856, 11857, 7487, 14301, 10388 };
      _wButCd0Coeffs = new uint[] { 8000, 11314, 8000, 8000, 6123, 14782, 3121, 8889, 13304, 15693 };
      _wLrCd0Coeffs = new uint[] { 8000, 8000, 11314, 11314, 6123, 14782, 6123, 14782 };
      _ausLookup = new byte[,] { 
        { 0x00, 0xFF, 0xFF, 0xFF }, 
        { 0x10, 0xFF, 0xFF, 0xFF }, 
        { 0x01, 0xFF, 0xFF, 0xFF }, 
        { 0x20, 0x21, 0xFF, 0xFF }, 
        { 0x11, 0x12, 0xFF, 0xFF }, 
        { 0x02, 0x03, 0xFF, 0xFF }, 
        { 0x13, 0x14, 0xFF, 0xFF },
        { 0x04, 0x05, 0xFF, 0xFF },
        { 0x22, 0x23, 0xFF, 0xFF }, 
        { 0x34, 0x35, 0xFF, 0xFF }, 
        { 0x06, 0x07, 0x08, 0x09 }, 
        { 0x24, 0x25, 0x26, 0x27 }, 
        { 0x36, 0x37, 0x38, 0x39 }, 
        { 0x22, 0x23, 0xFF, 0xFF } 
      };
    }
  }
}
