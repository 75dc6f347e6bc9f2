/*
 * Reads one string setting from an ApplicationSettingsBase-derived object, decodes it from Base64
 * into ASCII text and deserializes that XML into a typed value, reporting failure through a false
 * result instead of an exception.
 */
using Daltetia.Xml;
using System;
using System.Configuration;
using System.Text;

namespace Daltetia.Session.Providers
{
    sealed class Base64SettingsReaderProvider<TSettings>
    {
        readonly TSettings _source;
        readonly ASCIIEncoding _enc;

        /// <summary>
        /// The selector picks which string property of the settings is read. Any exception yields
        /// false with found set to default(T), whether it comes from the selector, a null or
        /// malformed Base64 string, or XML that does not fit T. An empty decoded string also yields
        /// false.
        /// </summary>
        public bool TryFetch<T>(Func<TSettings, string> value, out T found)
        {
            try
            {
                var bytes = Convert.FromBase64String(value(_source));
                var str = _enc.GetString(bytes);

                if (string.IsNullOrEmpty(str))
                {
                    found = default(T);
                    return false;
                }

                found = XmlString.Deserialize<T>(str);

                return true;
            }
            catch (Exception) // if settings can't be deserialized then fallback to default
            {
                found = default(T);
                return false;
            }
        }

        public Base64SettingsReaderProvider(TSettings source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Only the runtime type is checked, because TSettings itself carries no constraint.
            if (source as ApplicationSettingsBase == null)
                throw new InvalidCastException("Parameter source must be derived from ApplicationSettingsBase");

            _source = source;

            _enc = new System.Text.ASCIIEncoding();

        }
    }
}
