/*
 * Compares two sections field by field through an injected DoubleEqualityComparer. It keeps the
 * five per-field results of the latest Equals call in properties, which the debugger display
 * shows.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Daltetia.Math;

namespace Daltetia.Graphing.Services
{
    [DebuggerDisplay("a0IsEqual:{a0IsEqual}  a1IsEqual:{a1IsEqual}  a2IsEqual:{a2IsEqual}  b1IsEqual:{b1IsEqual}  b2IsEqual:{b2IsEqual}")]
    public sealed class BiquadComparer : IEqualityComparer<Biquad>
    {
        readonly DoubleEqualityComparer _numberComparer;

        public BiquadComparer(DoubleEqualityComparer numberComparer)
        {
            _numberComparer = numberComparer;
        }

        /// <summary>
        /// These flags hold only the most recent comparison, so an instance shared between callers
        /// reports whichever call ran last.
        /// </summary>
        public bool a0IsEqual { get; private set; }
        public bool a1IsEqual { get; private set; }
        public bool a2IsEqual { get; private set; }
        public bool b1IsEqual { get; private set; }
        public bool b2IsEqual { get; private set; }

        public bool Equals(Biquad x, Biquad y)
        {
            a0IsEqual = _numberComparer.Equals(x.a0, y.a0);
            a1IsEqual = _numberComparer.Equals(x.a1, y.a1);
            a2IsEqual = _numberComparer.Equals(x.a2, y.a2);
            b1IsEqual = _numberComparer.Equals(x.b1, y.b1);
            b2IsEqual = _numberComparer.Equals(x.b2, y.b2);

            // All five fields are compared before the results are combined, so every flag is
            // updated even when a0 already differs.
            return a0IsEqual && a1IsEqual && a2IsEqual && b1IsEqual && b2IsEqual;
        }

        /// <summary>
        /// Every biquad hashes alike, so biquads the tolerance treats as equal share a hash.
        /// </summary>
        public int GetHashCode(Biquad obj)
        {
            return 0;
        }
    }
}
