/*
 * Holds a file open for reading with FileShare.None, so no other handle can open it until Unlock
 * or Dispose releases the stream.
 */
using System;
using System.IO;

namespace Daltetia.Database.Providers
{
    internal sealed class ExclusiveFileLock : IDisposable
    {
        private FileStream _treasure;
        private readonly FileInfo _info;

        public void Unlock()
        {
            if (_treasure != null)
            {
                _treasure.Dispose();
                _treasure = null;
            }
        }
        public void Lock()
        {
            if (_treasure != null)
            {
                // A second Lock without an Unlock throws instead of opening another handle, while
                // Unlock on an unlocked instance does nothing.
                throw new UnauthorizedAccessException("Exclusive Lock already applied on " + _info.FullName);
            }
            _treasure = File.Open(_info.FullName, FileMode.Open, FileAccess.Read, FileShare.None);
        }
        public ExclusiveFileLock(FileInfo info)
        {
            _info = info;
        }

        public void Dispose()
        {
            Unlock();
        }
    }
}
