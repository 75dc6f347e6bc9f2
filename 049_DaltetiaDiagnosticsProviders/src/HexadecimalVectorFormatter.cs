/*
 * Renders a byte array as numbered rows of lowercase hex bytes, wordLength per row, each row
 * ending with a line break; exported as "Hexadecimal". Null and empty arrays return resource
 * strings instead of rows.
 */
using System.ComponentModel.Composition;
using System;
using System.Linq;
using System.Text;
using Daltetia.Diagnostics.Providers.Properties;

namespace Daltetia.Diagnostics.Providers
{
    [Export("Hexadecimal", typeof(IByteArrayFormatter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class HexadecimalVectorFormatter
        : IByteArrayFormatter
    {
        public string Parse(byte[] values, int wordLength)
        {
            if (wordLength <= 0) throw new ArgumentOutOfRangeException(nameof(wordLength));

            if (values == null) return Resources.NullArrayResponse;
            if (values.Length == 0) return Resources.EmptyArrayResponse;

            var i = 0;
            var retVal = new StringBuilder();
            int vectorNo = 0;

            while (true)
            {
                var skippedValues = values.Skip(i);
                if (skippedValues.Count() == 0)
                    break; //exit loop to return

                var taken = skippedValues.Take(wordLength);
                // "{0,2}" right-aligns the row number in two characters, so rows start "V  0 ", "V
                // 1 ", and so on.
                retVal.Append(String.Format("V {0,2} ", vectorNo++));
                foreach (var takenValue in taken)
                {
                    // For bytes {0x0A, 0xFF, 0x01} and wordLength 2 the rows are "V  0  0a ff"
                    // then "V  1  01".
                    retVal.Append(String.Format(" {0:x2}", takenValue));
                }
                retVal.AppendLine();
                i += wordLength;
            }
            return retVal.ToString();
        }
    }
}
