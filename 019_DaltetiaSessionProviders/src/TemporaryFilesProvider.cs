/*
 * Creates temporary files and keeps a list of those not yet deleted. The list is saved as
 * delimited text in LiteDB file storage under an id built from the machine and user names. Every
 * create or delete re-arms a one-shot timer, so the list is saved once the due time (1000 ms by
 * default) passes with no further change. TempFile.Dispose deletes its file and calls UnRegister
 * through the callback it was given. _padlock guards the list between callers and the timer
 * thread.
 */
namespace Daltetia.Session.Providers;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Daltetia.Diagnostics;

using LiteDB;

[Export(typeof(ITemporaryFilesProvider))]
[PartCreationPolicy(CreationPolicy.Shared)]
sealed class TemporaryFilesProvider : ITemporaryFilesProvider, IDisposable
{
    [DebuggerDisplay("File:{FileInfo.FullName, nq}\tSize:{FileInfo.Length, nq}byte(s)\t[{typeof(ITemporaryFile).FullName}]")]
    private sealed class TempFile : ITemporaryFile, IDisposable
    {
        private bool _deleted;
        private readonly Action<ITemporaryFile> _deReg;

        public FileInfo Info { get; }

        public string FullName => this.Info.FullName;

        internal TempFile(Action<ITemporaryFile> purgeLaterOn)
        {
            // Path.GetTempFileName creates an empty file on disk immediately, so the file exists
            // from construction.
            this.Info = new(Path.GetTempFileName());
            this._deReg = purgeLaterOn;
        }

        public override string ToString()
        {
            return this.Info.FullName;
        }

        public void Dispose()
        {
            try
            {
                // _deleted is set only after Delete succeeds; if Delete throws, the error is
                // swallowed and the file stays registered, so a later Dispose tries again.
                if (!this._deleted)
                {
                    this.Info.Delete();
                    this._deleted = true;
                    this._deReg(this);
                }
            }
            catch (Exception)
            {
                // never mind
            }
        }

        /// <summary>
        /// Two values are equal when their full paths match, ignoring case, whether the other value
        /// is a TempFile or a FileInfo.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is TempFile o1)
                return string.Equals(this.Info.FullName, o1.FullName, StringComparison.InvariantCultureIgnoreCase);

            if (obj is FileInfo o2)
                return string.Equals(this.Info.FullName, o2.FullName, StringComparison.InvariantCultureIgnoreCase);

            return false;
        }

        public override int GetHashCode()
        {
            return this.Info.GetHashCode();
        }
    }

    public static string ToPurgeFileName = $"temp.file.list.{Environment.MachineName}.{Environment.UserName}";
    public static char Delimiter = '\r';


    private readonly UserCentricConn _conn;
    private readonly List<ITemporaryFile> _undeletedTempFiles;
    private readonly object _padlock;
    private readonly long _autoSaveDueTime;
    private readonly Timer _autoSaveTimer;

    [ImportingConstructor]
    internal TemporaryFilesProvider(UserCentricConn conn) : this(conn, 1000)
    {
    }

    internal TemporaryFilesProvider(UserCentricConn conn, long autoSaveDueTimeMs)
    {
        this._conn = conn;
        this._undeletedTempFiles = [];
        this._padlock = new();
        this._autoSaveDueTime = autoSaveDueTimeMs;
        // The timer is created disarmed; Register and UnRegister arm it.
        this._autoSaveTimer = new(this.AutoSave, state: null, Timeout.Infinite, Timeout.Infinite);
    }

    internal void AutoSave(object? state)
    {
        try
        {
            lock (this._padlock)
            {
                var sb = new StringBuilder();
                // Each path is followed by the delimiter, so two files give "a\rb\r".
                this._undeletedTempFiles.ForEach(i => sb.Append($"{i.Info.FullName}{Delimiter}"));

                using LiteFileStream<string> fileStream = this._conn.Db.FileStorage.FindById(ToPurgeFileName).OpenWrite();
                byte[] c = Encoding.UTF8.GetBytes(sb.ToString());
                fileStream.Write(c, 0, c.Length);
            }
        }
        catch (Exception ex)
        {
            // Save errors are swallowed unless a debugger is attached.
            if (Debugger.IsAttached)
                throw ex;
        }
    }

    public ITemporaryFile Create()
    {
        var file = new TempFile(this.UnRegister);
        this.Register(file);
        return file;
    }

    internal void Register(ITemporaryFile item)
    {
        lock (this._padlock)
        {
            this._undeletedTempFiles.Add(item);
        }

        // After disposal the list still changes, but the disposed timer is left alone.
        if (this._disposedValue)
            return;

        // Each call pushes the due time back. Example: with a 1000 ms delay, creates at 0 ms and
        // 600 ms lead to one save at about 1600 ms.
        this._autoSaveTimer.Change(this._autoSaveDueTime, Timeout.Infinite);
    }

    internal void UnRegister(ITemporaryFile item)
    {
        lock (this._padlock)
        {
            this._undeletedTempFiles.Remove(item);
        }

        if (this._disposedValue)
            return;

        this._autoSaveTimer.Change(this._autoSaveDueTime, Timeout.Infinite);
    }

    private bool _disposedValue;

    private void Dispose(bool disposing)
    {
        if (!this._disposedValue)
        {
            if (disposing)
            {
                // Must be disposed at time of closing app.
                this._conn.Db.Dispose();
                // The database is disposed before the timer is stopped, and the timer is then
                // released.
                this._autoSaveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                this._autoSaveTimer.Dispose();
            }

            this._disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
