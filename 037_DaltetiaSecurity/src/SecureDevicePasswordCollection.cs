/*
 * Loads the embedded device password XML from this assembly and wraps each entry in a
 * SecureDevicePassword. The collection exposes the wrapped entries as an enumerable and disposes
 * them all together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Daltetia.Xml;

namespace Daltetia.Security
{
    /// <summary>
    /// Manejo de collection de passwords protegidos en memoria
    /// </summary>
    internal sealed class SecureDevicePasswordCollection : IEnumerable<SecureDevicePassword>, IDisposable
    {
        readonly List<SecureDevicePassword> _items;
        /// <summary>
        /// Constructor de instancia
        /// </summary>
        public SecureDevicePasswordCollection()
        {
            var type = GetType();
            var assembly = type.Assembly;
            // This must match the embedded resource name exactly; GetManifestResourceStream
            // returns null for an unknown name.
            const string resource = "Daltetia.Security.Resources.device.passwords.xml";
            using (var specStream = assembly.GetManifestResourceStream(resource))
            {
                var definition = XmlFile.Deserialize<DevicePasswords>(specStream);
                _items = new List<SecureDevicePassword>();
                // Entries keep their file order, so FirstOrDefault in
                // OemPasswordAutenticationProvider returns the earliest entry whose upper-cased
                // password matches.
                definition.Items.ForEach(p => _items.Add(new SecureDevicePassword(p)));
            }
        }
        /// <summary>
        /// Numerador tipado
        /// </summary>
        /// <returns></returns>
        public IEnumerator<SecureDevicePassword> GetEnumerator()
        {
            // Hands out the inner list's enumerator, so changing the list during enumeration would
            // throw.
            return _items.GetEnumerator();
        }
        /// <summary>
        /// Numerador tipado
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        private bool _isDisposed;
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Releases every entry's SecureString; the _isDisposed flag makes repeated
                    // Dispose calls do nothing.
                    _items.ForEach(i => i.Dispose());
                }
                _isDisposed = true;
            }
        }
        /// <summary>
        /// Destructor de instancia
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
