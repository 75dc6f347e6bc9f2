/*
 * Holds one device password as a read-only SecureString, together with the device Id and the Ids
 * of any secondary accounts, all built from a DevicePassword entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace Daltetia.Security
{
    public sealed class SecureDevicePassword : IDisposable
    {
        public SecureString Password { get; }

        public string Id { get; }

        public IEnumerable<string> SecondaryAccounts { get; }

        internal SecureDevicePassword(DevicePassword item)
        {
            var sec = new SecureString();
            // The password is upper-cased before it is copied character by character into the
            // SecureString, and is then made read-only.
            item.Password.ToUpper().ToList().ForEach(sec.AppendChar);
            sec.MakeReadOnly();
            // SecondaryAccounts stays null when the source has none.
            if (item.SecondaryAccounts != null && item.SecondaryAccounts.Any())
            {
                SecondaryAccounts = item.SecondaryAccounts.Select(i => i.Id).ToList();
            }
            Password = sec;
            Id = item.Id;
        }
        private bool _isDisposed;
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // After disposal the Password SecureString can no longer be read.
                    Password.Dispose();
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
    }
}
