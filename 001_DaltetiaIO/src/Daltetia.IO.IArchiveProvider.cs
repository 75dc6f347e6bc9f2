/*
 * A disposable archive handle that exposes its file path and an explicit Close.
 */
using System;

namespace Daltetia.IO
{
    public interface IArchiveProvider : IDisposable
    {
        string FilePath { get; }
        void Close();
    }
}
