/*
 * Turns a DevName into display text: a null or empty value gives an empty string; otherwise every
 * NUL character is removed and the surrounding whitespace trimmed.
 */
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IDevNameToValidStringConverter))]
    [PartCreationPolicy(CreationPolicy.Any)]
    sealed class DevNameToValidStringProvider : IDevNameToValidStringConverter
    {
        public string Parse(DevName value)
        {
            if (string.IsNullOrEmpty(value.Value)) return string.Empty;
            return value.Value.Replace("\0", "").Trim();
        }
    }
}
