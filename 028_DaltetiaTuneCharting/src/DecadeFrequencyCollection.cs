/*
 * Builds the multiples 1 to 9 of each power-of-ten decade from startFrequency up to endFrequency,
 * with one item per multiple.
 */
using System.Collections.Generic;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Tune.Charting
{
    /// <seealso cref="System.Collections.Generic.List&lt;Daltetia.Tune.Charting.DecadeFrequencyItem&gt;" />
    internal sealed class DecadeFrequencyCollection : List<DecadeFrequencyItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DecadeFrequencyCollection"/> class.
        /// </summary>
        /// <param name="startFrequency">The start frequency.</param>
        /// <param name="endFrequency">The end frequency.</param>
        public DecadeFrequencyCollection(int startFrequency, int endFrequency)
        {
            var currentMultiplyier = startFrequency;
            // Each pass covers one decade. A start of 10 and an end of 1000 give decades 10, 100
            // and 1000, so 27 items from 10 to 9000. A start above the end gives an empty list.
            while(currentMultiplyier <= endFrequency)
            {
                for(int i = 1; i <= 9; i++)
                {
                    this.Add(new DecadeFrequencyItem
                             {
                                 Decade = i,
                                 DecadeFrequency = i * currentMultiplyier
                             });
                }

                // Only the decade base is checked against endFrequency, so items in the last
                // decade can exceed it.
                currentMultiplyier = currentMultiplyier * 10;
            }
        }
    }
}
