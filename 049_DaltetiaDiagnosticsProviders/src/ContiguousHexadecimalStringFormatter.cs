/*
 * Renders a byte array as lowercase hex with no spaces inside a word and one space between words
 * of wordLength bytes; exported as "contiguous.hexadecimal".
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System;
using Daltetia.Diagnostics.Providers.Properties;

namespace Daltetia.Diagnostics.Providers
{
    [Export("contiguous.hexadecimal", typeof(IByteArrayFormatter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ContiguousHexadecimalStringFormatter
        : IByteArrayFormatter
    {
        public string Parse(byte[] values, int wordLength)
        {
            if (wordLength <= 0) throw new ArgumentOutOfRangeException(nameof(wordLength));

            if (values == null) return Resources.NullArrayResponse;
            if (values.Length == 0) return Resources.EmptyArrayResponse;

            var i = 0;
            var retVal = new StringBuilder();

            while (true)
            {
                var skippedValues = values.Skip(i);
                if (skippedValues.Count() == 0)
                    break; //exit loop to return

                var taken = skippedValues.Take(wordLength);
                foreach (var takenValue in taken)
                {
                    // Two hex digits per byte with a leading zero, so bytes {0x0A, 0xFF, 0x01}
                    // with wordLength 2 give "0aff 01".
                    retVal.Append(string.Format("{0:x2}", takenValue));
                }
                retVal.Append(" ");
                i += wordLength;
            }
            // Trim drops the space appended after the final word.
            return retVal.ToString().Trim();
        }
    }
}
