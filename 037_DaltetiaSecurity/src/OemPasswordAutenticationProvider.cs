using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;

namespace Daltetia.Security
{
    /// <summary>
    /// Provee acceso de proveedor
    /// </summary>
    [Export(typeof(OemPasswordAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OemPasswordAutenticationProvider : IDisposable
    {
        readonly DefaultSecureStringEqualityComparerProvider _comparer;
        readonly SecureDevicePasswordCollection _devicePasswords;
        /// <summary>
        /// Constructor de instancia
        /// </summary>
        public OemPasswordAutenticationProvider()
        {
            // Each instance loads and owns its own copy of the passwords, and Dispose releases
            // them.
            _devicePasswords = new SecureDevicePasswordCollection();
            _comparer = new DefaultSecureStringEqualityComparerProvider();
        }

        /// <summary>
        /// Número total de credenciales disponibles para negociar un proveedor válido.
        /// </summary>
        public int CandidateCount { get => _devicePasswords.Count(); }
        /// <summary>
        /// Confirma que la sesión de acceso pertence a un proveedor.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Authenticate(SecureString password, out string accountId)
        {
            // Empty input fails without scanning. A null password throws here.
            if (password.Length == 0)
            {
                // On failure accountId is empty, never null.
                accountId = string.Empty;
                return false;
            }
            // Stored passwords were upper-cased at load, and the typed value reaches the comparer
            // as given. If two entries share a password, the first one wins.
            var device = _devicePasswords.FirstOrDefault(i => _comparer.Equals(i.Password, password));
            if (device is null)
            {
                accountId = string.Empty;
                return false;
            }
            else
            {
                accountId = device.Id;
                return true;
            }
        }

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
