/*
 * Loads the device password list from an XML resource embedded in this assembly and exposes it as
 * a sequence of SecureDevicePassword entries. Each entry is converted once, at construction, so
 * every collection instance parses the resource anew. The collection owns the entries it creates,
 * and disposing it disposes each one.
 */
using Daltetia.Xml;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Daltetia.Security
{
    internal sealed class SecureDevicePasswordCollection : IEnumerable<SecureDevicePassword>, IDisposable
    {
        private readonly List<SecureDevicePassword> _items;

        public SecureDevicePasswordCollection()
        {
            using (var stream =
                this.GetType().Assembly.GetManifestResourceStream("Daltetia.Security.Resources.device.passwords.xml"))
            {
                var passwords = XmlFile.Deserialize<DevicePasswords>(stream);
                _items = new List<SecureDevicePassword>();
                // Entries keep the file's order, which decides the winner when two devices share a
                // password.
                passwords.Items.ForEach(p => _items.Add(new SecureDevicePassword(p)));
            }
        }

        public IEnumerator<SecureDevicePassword> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #region IDisposable

        private bool _isDisposed;

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Enumerators handed out earlier will yield disposed passwords once this has
                    // run.
                    _items.ForEach(i=>i.Dispose());
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            // ReSharper disable once GCSuppressFinalizeForTypeWithoutDestructor
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
