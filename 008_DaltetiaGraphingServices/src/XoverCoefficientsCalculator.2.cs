/*
 * Builds a crossover filter as a bank of four sections. For each stage, a packed lookup entry
 * chosen by shape and stage selects an alignment family and a table index. CalcBztXoverCoeffs
 * turns that table's prototype terms into a normalised section, which the mapping leaves unchanged
 * at a quarter of the sample rate. Calc then bypasses, mutes or maps each section to freq through
 * BiquadConformalMapFactory, depending on the frequency limits. Stage 0 also carries the gain.
 */
using System;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public sealed class XoverCoefficientsCalculator
    {
        readonly BiquadConformalMapFactory _bdqFactory;

        public Biquad[] Calc(XoverShape shape, bool isHighPass, bool isOffAtEnd, double freq, double gain)
        {
            var result = new Biquad[NumFilters];

            for (var k = 0; k < result.Length; k++)
            {
                // Each element is set in place, because indexing an array yields the struct
                // variable itself, not a copy.
                result[k].Bypass();
            }

            for (var i = 0; i < NumFilters; i++)
            {
                // This writes result[i] and reports whether the stage is first order; the branches
                // below may then overwrite result[i].
                var isFirstOrder = CalcBztXoverCoeffs(result, shape, isHighPass, gain, i);

                // A low-pass at or above 25000 Hz, or a high-pass at or below 20 Hz, passes
                // everything. Stage 0 becomes a plain gain (6 dB gives a0 ≈ 1.995) and the later
                // stages become unity.
                if ((!isHighPass && freq >= MaxFilterFreq) || (isHighPass && freq <= MinFilterFreq))
                {
                    result[i].Bypass((i == 0)? gain : 0.0f);
                }
                else
                {
                    // Mutes only when isOffAtEnd is set and the filter sits at the opposite limit:
                    // a low-pass at or below 20 Hz, or a high-pass at or above 25000 Hz.
                    if (!isOffAtEnd || !((!isHighPass && freq <= MinFilterFreq) || (isHighPass && freq >= MaxFilterFreq)))
                    {
                        result[i] = (isFirstOrder) ? _bdqFactory.CalcFirstOrder(result[i], freq) : _bdqFactory.Calc(result[i], freq);
                    }
                    else
                    {
                        result[i].Mute();
                    }
                }
            }

            return result;
        }

        public XoverCoefficientsCalculator(BiquadConformalMapFactory factory)
        {
            _bdqFactory = factory;

            #region Prototype Coefficients

            _wBessCd1HiCoeffs = new uint[] { 8000, 7626, 0, 9190, 7312};
            _wBessCd1LoCoeffs = new uint[] { 8000, 8393, 0, 6964, 8753 };     
            _wBessCd0HiStopCoeffs = new uint[] { 13856, 11303, 8548, 16428, 9495 };
            _wBessCd0LoStopCoeffs = new uint[] { 13856, 11857, 7487, 14301, 10388 };
            _wButCd0Coeffs = new uint[] { 8000, 11314, 8000, 8000, 6123, 14782, 3121, 8889, 13304, 15693 };
            _wLrCd0Coeffs = new uint[] { 8000, 8000, 11314, 11314, 6123, 14782, 6123, 14782 };

            // Rows are indexed by (int)shape and columns by stage, so XoverShape values must lie
            // from 0 to 13. Each entry is an alignment id (0, 16, 32 or 48) plus a table index.
            // Every index lands inside the table its alignment selects, and Bypass marks unused
            // stages.
            _ausLookup = new byte[,] { 
               { 0 + 0, Bypass, Bypass, Bypass },
               { 16 + 0, Bypass, Bypass, Bypass },
               { 0 + 1, Bypass, Bypass, Bypass },
               { 32 + 0 , 32 + 1, Bypass, Bypass },
               { 16 + 1 , 16 + 2, Bypass, Bypass },
               { 0 + 2 , 0 + 3, Bypass, Bypass },
               { 16 + 3, 16 + 4, Bypass, Bypass }, 
               { 0 + 4 , 0 + 5, Bypass, Bypass }, 
               { 32 + 2, 32 + 3, Bypass, Bypass }, 
               { 48 + 4, 48 + 5, Bypass, Bypass }, 
               { 0 + 6 , 0 + 7, 0 + 8, 0 + 9 },
               { 32 + 4, 32 + 5, 32 + 6, 32 + 7 },
               { 48 + 6, 48 + 7, 48 + 8, 48 + 9 },
               { 32 + 2, 32 + 3, Bypass, Bypass }
            
            };
            #endregion
        }

        private readonly uint[] _wBessCd1HiCoeffs;
        private readonly uint[] _wBessCd1LoCoeffs;
        private readonly uint[] _wBessCd0HiStopCoeffs;
        private readonly uint[] _wBessCd0LoStopCoeffs;
        private readonly uint[] _wButCd0Coeffs;
        private readonly uint[] _wLrCd0Coeffs;

        private readonly byte[,] _ausLookup;
        
        public const double MaxFilterFreq = 25000;
        public const double MinFilterFreq = 20.0;
        
        public const double HighPassMinimumOffFrequency = 20.2;

        private const int NumFilters = 4;
        private const double ScoeffScale = 0.000125; //  integer/8000
        private const double RecipHcSqrd = 0.29313401;
        private const byte Bypass = (byte)255;

        private const byte ButterworthAlignmentId = 0;
        private const byte BesselAlignmentId = 16;
        private const byte LrAlignmentId = 32;
        private const byte HardmanAlignmentId = 48;
        /// <summary>
        /// These name the two nibbles of a lookup entry; CalcBztXoverCoeffs applies the same masks
        /// as literals.
        /// </summary>
        private const byte LookupMask = 15;
        private const byte AlignmentIdMask = 240;

        private bool CalcBztXoverCoeffs(Biquad[] coeffBank, XoverShape shape, bool isHiPass, double gain, int stage)
        {
            var bqd = new Biquad();
            var isFirst = false;
            // Reads the lookup entry for this shape and stage. For an entry of 32 + 1, the upper
            // nibble 0x20 selects the default case and the lower nibble selects index 1.
            var index = _ausLookup[(int)shape, stage];
            const double unitGain = 1.0;
            double cs;

            if (index == Bypass)
            {
                bqd.Bypass();
                coeffBank[stage] = bqd;
                return false; 
            }

            // The defaults give a high-pass numerator (cn2 = 1); a low-pass swaps this for cn0 =
            // 1.
            Splane cffs = new Splane(0.0, 1.0, 0.0, 0.0, 1.0);

            if (!isHiPass)
            {
                cffs.cn0 = 1.0;
                cffs.cn2 = 0.0;
            }

            // First order stage
            if ((shape == XoverShape.First) || ((shape == XoverShape.Butterworth3 || shape == XoverShape.Bessel3) && (stage == 1)) || shape == XoverShape.LR2)
            {
                // A first-order stage has no cd1 term, and a first-order high-pass uses cn1 in
                // place of cn2. CalcFirstOrder later moves the mapped result into the first-order
                // slots.
                isFirst = true;
                cffs.cd1 = 0.0;

                if (isHiPass)
                {
                    cffs.cn1 = 1.0;
                    cffs.cn2 = 0.0;
                }
            }

            var x = index & 0xF0; // upper nibble shape 
            index &= 0x0F; // lower nibble index

            // Case 0x10 is BesselAlignmentId, 0x30 is HardmanAlignmentId and 0x00 is
            // ButterworthAlignmentId; LrAlignmentId (0x20) falls to the default case.
            switch (x & 0xF0)
            {

                case 0x10:

                    // Bessel-derived
                    if (!isHiPass)
                    { 
                        // Low-pass Bessel stages read the Hi tables and high-pass stages read the
                        // Lo tables. Table values are scaled by ScoeffScale, so 8000 becomes 1.0.
                        cffs.cd0 = ScoeffScale * (double)_wBessCd0HiStopCoeffs[index];
                        cffs.cd1 = ScoeffScale * (double)_wBessCd1HiCoeffs[index];
                    }
                    else
                    { 
                        cffs.cd0 = ScoeffScale * (double)_wBessCd0LoStopCoeffs[index];
                        cffs.cd1 = ScoeffScale * (double)_wBessCd1LoCoeffs[index];
                        // For every index except 1, the high-pass numerator takes cd1 as its cn2
                        // term.
                        if (index != 1) cffs.cn2 = cffs.cd1;
                    }

                    break;

                case 0x30:
                    // Only the first stage of this family scales its numerator by RecipHcSqrd, on
                    // cn2 for a low-pass and on cn0 for a high-pass; its denominator uses the
                    // _wButCd0Coeffs table.
                    if (stage == 0)
                    {
                        if (!isHiPass)
                            cffs.cn2 = RecipHcSqrd;
                        else
                            cffs.cn0 = RecipHcSqrd;
                    }

                    cffs.cd0 = ScoeffScale * (double)_wButCd0Coeffs[index];
                    break;

                case 0x00:
                    cffs.cd0 = ScoeffScale * (double)_wButCd0Coeffs[index];
                    break;

                default:
                    cffs.cd0 = ScoeffScale * (double)_wLrCd0Coeffs[index];
                    break;
            }

            // Example, a second-order low-pass with entry 32 + 0: cd0 = 8000 × 0.000125 = 1 and
            // cd1 = 1, so cs = 3, b1 = 0, b2 = 1, a0 = 1, a1 = 2 and a2 = 1. After Normalise the
            // numerator is 1/3, 2/3, 1/3 and b2 is 1/3.
            cs = unitGain + cffs.cd1 + cffs.cd0;
            bqd.b1 = 2.0 - 2.0 * cffs.cd1;
            bqd.b2 = -cffs.cd0 + unitGain + cffs.cd1;

            bqd.a0 =  (cffs.cn0 + cffs.cn2 +  cffs.cn1);
            bqd.a1 =  2.0 * cffs.cn0 - 2.0 * cffs.cn2;
            bqd.a2 =  -cffs.cn1 + cffs.cn0 + cffs.cn2;

            // Normalise changes bqd in place, so its return value need not be kept.
            bqd.Normalise(cs);

            if (stage == 0)
            { 
                // The gain goes into the numerator of stage 0 only, so the whole cascade is scaled
                // once: -6 dB multiplies by about 0.501.
                double mul = Math.Pow(10.0, gain / 20.0);
                bqd.a0*=mul;
                bqd.a1*=mul;
                bqd.a2*=mul;
            }

            coeffBank[stage] = bqd;

            // This flag tells Calc whether to map the stage with CalcFirstOrder.
            return isFirst; 
        }
    }
}
