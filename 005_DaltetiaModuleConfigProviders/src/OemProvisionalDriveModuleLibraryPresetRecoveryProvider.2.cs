/*
 * Keeps one provisional drive module library preset on a LiteDb connection and moves it between a
 * provisional store and the committed preset store. Commit, Store and Delete each check
 * authorization first. Store only reschedules the auto-save timer, and ProvisionalSave, which has
 * the timer callback signature, writes the provisional copy. Writes run under the shared
 * _syncObject lock and stop once Delete has set _isDeleted. The connection, lock object and timer
 * are assigned outside the constructor, so they must be set before any of these calls.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig.Providers.Properties;
using System;
using System.ComponentModel.Composition;
using System.Threading;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class OemProvisionalDriveModuleLibraryPresetRecoveryProvider : IProvisionalDriveModuleLibraryPresetRecoveryProvider, IDisposable
    {
        public OemProvisionalDriveModuleLibraryPresetRecoveryProvider(ExportFactory<RepoUniversalGuard> universalGuardFactory)
        {
            _universalGuardFactory = universalGuardFactory;
        }

        internal LiteDbConnection _connection;
        internal object _syncObject;
        internal Timer _autoSaveTimer;
        private bool _isDeleted;
        private ExportFactory<RepoUniversalGuard> _universalGuardFactory;

        /// <summary>
        /// Passes only when the current user is an OEM user and the preset's account id equals the
        /// connection's account id. Otherwise it throws UnauthorizedAccessException, with the
        /// database path and the outcome of both checks added to Data for diagnosis.
        /// </summary>
        private void AssertAuthorization()
        {
            var isOemUser = Daltetia.Security.CurrentUserSecuityPrincipal.UserType == Daltetia.Security.AuthorisedUserType.OemUser;
            var isAccounIdMatch = this.Preset.Authorisation.AccountId == this._connection.Info.AccountId;

            if (isOemUser && isAccounIdMatch)
            {
                return;
            }

            UnauthorizedAccessException exception = new UnauthorizedAccessException(Resources.InsufficientsRights);
            exception.Data.Add(Resources.DbFileName, this._connection?.Path);
            exception.Data.Add(Resources.IsOemUserViolation, $"{isOemUser} {Daltetia.Security.CurrentUserSecuityPrincipal.UserType}");
            exception.Data.Add(Resources.AccounIdMatchViolation, $"{isAccounIdMatch} {this.Preset.Authorisation.AccountId}={this._connection.Info.AccountId}");
            throw exception;
        }
        public DateTime UpdatedOn
        {
            get;
            internal set;
        }

        public IDriveModuleLibraryPreset Preset 
        { 
            get; 
            internal set; 
        }

        public bool IsAltered
        {
            get;
            internal set;
        }

        public void Commit()
        {
            this.AssertAuthorization();

            lock (this._syncObject)
            {
                // After Delete, a commit does nothing, so a removed preset is not written back.
                if (this._isDeleted)
                {
                    return;
                }

                var retrieve = new RetrieveDriveModulePresetProvider();
                var connectedPreset = retrieve.Fetch(this._connection, this.Preset.Id);
                var update = new UpdateDriveModulePresetProvider();
                update.Update(
                    this._connection,
                    (DriveModuleLibraryPreset)this.Preset);

                // Once the preset is written to the committed store, the provisional record gets
                // its altered flag cleared and is stamped with local time.
                var entity = this._connection.ProvisionalPresets.FindById(this.Preset.Id);
                entity.IsAltered = false;
                entity.UpdatedOn = DateTime.Now;
                this._connection.ProvisionalPresets.Update(entity);
            }
        }

        public void Store()
        {
            this.AssertAuthorization();
            // A due time of 1000 ms with an infinite period fires once. Each further Store within
            // that second pushes the due time back again, so a burst of edits ends in a single
            // save.
            this._autoSaveTimer.Change(1000, Timeout.Infinite);
        }

        ExportLifetimeContext<RepoUniversalGuard> _guardExport;

        internal void ProvisionalSave(object state)
        {
            // The guard export is created on the first save and then reused. Dispose releases it.
            if (_guardExport == null)
            {
                _guardExport = _universalGuardFactory.CreateExport();
            }

            lock (this._syncObject)
            {
                if (this._isDeleted)
                {
                    return;
                }
                // Stops the timer so that an already pending due time does not trigger a second
                // save.
                this._autoSaveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                var retrieve = new RetrieveDriveModulePresetProvider();
                var connectedPreset = retrieve.Fetch(this._connection, this.Preset.Id);
                try
                {
                    _guardExport.Value.Assert(this.Preset, nameof(Preset));
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                {
                    // A preset that fails the guard is skipped without saving. Exceptions of any
                    // other type still propagate to the caller.
                    return;
                }
                var update = new UpdateProvisionalPresetProvider();
                update.Update(
                    this._connection,
                    (DriveModuleLibraryPreset)this.Preset);
            }
        }

        public void Delete()
        {
            this.AssertAuthorization();

            lock (this._syncObject)
            {
                // The flag is set inside the lock, so a Commit or ProvisionalSave waiting on the
                // lock returns without writing once the delete is done.
                this._isDeleted = true;
                this._autoSaveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _connection.ProvisionalPresets.Delete(this.Preset.Id);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; 

        /// <summary>
        /// Runs its body only on the first call. It releases the guard export, but not the
        /// connection or the timer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _guardExport?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
