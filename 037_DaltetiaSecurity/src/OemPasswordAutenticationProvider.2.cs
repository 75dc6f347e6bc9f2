/*
 * Checks a supplied password against the device passwords loaded from an embedded resource and
 * reports which device account it belongs to. The collection and the secure-string comparer are
 * created once in the constructor. Authenticate scans the collection for the first stored password
 * the comparer considers equal. Disposing the provider disposes the collection, and through it
 * every stored SecureString.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;

namespace Daltetia.Security
{
    [Export(typeof(OemPasswordAutenticationProvider))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public sealed class OemPasswordAutenticationProvider : IDisposable
    {
        private readonly DefaultSecureStringEqualityComparerProvider _comparer;
        private readonly SecureDevicePasswordCollection _devicePasswords;

        /// <summary>
        /// On success returns true with the matching device Id. On an empty password or no match it
        /// returns false with accountId set to an empty string.
        /// </summary>
        public bool Authenticate(SecureString password, out string accountId)
        {
            if (password.Length == 0)
            {
                accountId = string.Empty;
                return false;
            }
            // If several devices share a password, the first one in resource order wins.
            var device = _devicePasswords.FirstOrDefault(i => _comparer.Equals(i.Password, password));
            if (device == null)
            {
                accountId = string.Empty;
                return false;
            }
            accountId = device.Id;
            return true;
        }

        public OemPasswordAutenticationProvider()
        {
            _devicePasswords = new SecureDevicePasswordCollection();
            _comparer = new DefaultSecureStringEqualityComparerProvider();
        }
        #region IDisposable

        private bool _isDisposed;

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _devicePasswords.Dispose();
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
