/*
 * Caches a typed value for one settings string, loading it through Base64SettingsReaderProvider
 * and writing it back through Base64SettingsWriterProvider with the supplied getter and setter.
 * The value is loaded in the constructor. If it cannot be read, the default factory supplies a
 * value, and that value is saved at once, so an unreadable stored setting is overwritten with the
 * default.
 */
using System;
using System.Configuration;
using System.Linq;

namespace Daltetia.Session.Providers
{
    sealed class Base64SettingsValueProvider<TSettings, T>
    {
        readonly Func<T> _default;
        readonly Action<TSettings, string> _setter;
        readonly Func<TSettings, string> _getter;
        readonly Base64SettingsReaderProvider<TSettings> _reader;
        readonly Base64SettingsWriterProvider<TSettings> _writer;
        T _value;

        /// <summary>
        /// Assigning Value only replaces the cached field; nothing reaches the settings store until
        /// Save is called.
        /// </summary>
        public T Value
        {
            // as long as T is a serializable class, any mutation of the instance will be persisted on Save.
            get => _value;
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Save the current value to the settings.
        /// </summary>
        public void Save() => _writer.Save(Value, _setter);

        /// <summary>
        /// Re-reads the setting. On any read failure the cached value is replaced by a fresh
        /// default and that default is written back, discarding whatever was stored.
        /// </summary>
        public void Refresh()
        {
            if (_reader.TryFetch(_getter, out T value))
                _value = value;
            else
            {
                _value = _default();
                Save();
            }
        }

        public Base64SettingsValueProvider(TSettings source, Func<TSettings, string> getter, Action<TSettings, string> setter, Func<T> @default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (getter == null)
                throw new ArgumentNullException(nameof(getter));
            if (setter == null)
                throw new ArgumentNullException(nameof(setter));
            if (@default == null)
                throw new ArgumentNullException(nameof(@default));
            if (source as ApplicationSettingsBase == null)
                throw new InvalidCastException("Parameter source must be derived from ApplicationSettingsBase");

            _default = @default; _setter = setter; _getter = getter;
            _reader = new Base64SettingsReaderProvider<TSettings>(source);
            _writer = new Base64SettingsWriterProvider<TSettings>(source);

            // Refresh runs during construction, so a missing or unreadable setting has already
            // been replaced by the default when the constructor returns.
            Refresh();
        }
    }
}
