/*
 * Serializes a value to XML, turns it into ASCII bytes and stores the Base64 form through a
 * caller-supplied setter, then saves the settings object; it is the inverse of
 * Base64SettingsReaderProvider.
 */
using Daltetia.Xml;
using System;
using System.Configuration;
using System.Text;

namespace Daltetia.Session.Providers
{
    sealed class Base64SettingsWriterProvider<TSettings>
    {
        readonly TSettings _source;
        readonly Action<TSettings> _save;
        readonly ASCIIEncoding _enc;

        /// <summary>
        /// Saving persists every setting of the source object, not only the one the setter wrote.
        /// Exceptions from serialization or saving reach the caller.
        /// </summary>
        public void Save<T>(T @object, Action<TSettings, string> setter)
        {
            var str = XmlString.Serialize(@object); var bytes = _enc.GetBytes(str.ToString());
            var saveValue = Convert.ToBase64String(bytes);
            setter(_source, saveValue);
            _save(_source);
        }

        public Base64SettingsWriterProvider(TSettings source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (source as ApplicationSettingsBase == null)
                throw new InvalidCastException("Parameter source must be derived from ApplicationSettingsBase");

            _source = source;

            // The constructor's type check guarantees this cast is not null.
            _save = o => (o as ApplicationSettingsBase).Save();

            _enc = new System.Text.ASCIIEncoding();
        }
    }
}
