using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace Daltetia.Security
{
    /// <summary>
    /// Resguardo de Password, posee la funcionalidad de proteger el Password en memoria
    /// </summary>
    public sealed class SecureDevicePassword : IDisposable
    {
        /// <summary>
        /// Password protegido en memoria
        /// </summary>
        public SecureString Password { get; }
        /// <summary>
        /// Identificador del objeto <see cref="SecureDevicePassword"/>
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Cuentas secundarias autorizadas
        /// </summary>
        public IEnumerable<string> SecondaryAccounts { get; } 

        internal SecureDevicePassword(DevicePassword item)
        {
            var secure = new SecureString();
            // Upper-cased before storing, so lookups must match the upper-case form.
            item.Password.ToUpper()
                .ToList()
                .ForEach(secure.AppendChar);
            // Read-only so later comparisons cannot change the stored password.
            secure.MakeReadOnly();

            // Stays null, not empty, when the entry lists no secondary accounts.
            if (item.SecondaryAccounts != null && item.SecondaryAccounts.Any()) 
            {
                SecondaryAccounts = item.SecondaryAccounts.Select(i => i.Id).ToList();
            }

            Password = secure;
            Id = item.Id;
        }
        private bool _isDisposed;

        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Disposing clears the password, so the instance must not be compared
                    // afterwards.
                    Password.Dispose();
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
