/*
 * Holds a read handle opened with no sharing on a file, so other openers get a sharing violation
 * until Unlock or Dispose releases it.
 */
using System;
using System.IO;

namespace Daltetia.Database.Providers
{
    internal sealed class ExclusiveFileLock : IDisposable
    {
        private readonly FileInfo _info;
        private FileStream _lockedStream;

        public ExclusiveFileLock(FileInfo info)
        {
            _info = info;
        }

        public void Dispose()
        {
            Unlock();
        }


        public void Unlock()
        {
            if (_lockedStream != null)
            {
                _lockedStream.Dispose();
                _lockedStream = null;
            }
        }

        public void Lock()
        {
            if (_lockedStream != null)
            {
                // Locking twice on one instance throws instead of replacing the held stream; call
                // Unlock before locking again.
                throw new System.UnauthorizedAccessException(
                    "Exclusive Lock already applied " + "on " + _info.FullName);
            }
            _lockedStream = File.Open(_info.FullName, FileMode.Open, FileAccess.Read, FileShare.None);
        }
    }
}
