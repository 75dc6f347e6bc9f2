/*
 * Renders a byte array as numbered rows of binary text, wordLength bytes per row, and is exported
 * under the contract name "Binary" so callers can select it by name.
 */
using System.ComponentModel.Composition;
using System;
using System.Linq;
using System.Text;
using Daltetia.Diagnostics.Providers.Properties;

namespace Daltetia.Diagnostics.Providers
{
    [Export("Binary", typeof(IByteArrayFormatter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class BinaryVectorFormatter
        : IByteArrayFormatter
    {
        public string Parse(byte[] values, int wordLength)
        {
            // A non-positive wordLength is rejected first, because the loop advances by wordLength
            // and would never end at zero.
            if (wordLength <= 0) throw new ArgumentOutOfRangeException(nameof(wordLength));

            if (values == null) return Resources.NullArrayResponse;
            if (values.Length == 0) return Resources.EmptyArrayResponse;

            var i = 0;
            var retVal = new StringBuilder();
            var vectorNo = 0;

            while (true)
            {
                var skippedValues = values.Skip(i);
                if (skippedValues.Count() == 0)
                    break; //exit loop to return

                var taken = skippedValues.Take(wordLength);
                // The row label is "V " plus the row number padded to width 2, e.g. row 3 gives "V
                // 3 ".
                retVal.Append("V " + vectorNo++.ToString().PadLeft(2) + " ");

                foreach (var takenValue in taken)
                {
                    // Each byte becomes eight binary digits, e.g. 5 gives " 00000101"; the last
                    // row may hold fewer than wordLength bytes.
                    retVal.Append(" " + Convert.ToString(takenValue, 2).PadLeft(8, '0'));
                }
                retVal.AppendLine();
                i += wordLength;
                
            }
            return retVal.ToString();
        }
    }
}
