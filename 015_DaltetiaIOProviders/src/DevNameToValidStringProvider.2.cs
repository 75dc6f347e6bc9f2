/*
 * Converts a DevName into a display string by removing every null character and trimming
 * surrounding whitespace, and returns an empty string when the underlying value is null or empty.
 */
#nullable enable
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IDevNameToValidStringConverter))]
    [PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class DevNameToValidStringProvider : IDevNameToValidStringConverter
    {
        public string Parse(DevName value)
        {
            if (string.IsNullOrEmpty(value.Value))
            {
                return string.Empty;
            }

            var result = value.Value.Replace("\0", string.Empty).Trim();
            return result;
        }
    }
}
