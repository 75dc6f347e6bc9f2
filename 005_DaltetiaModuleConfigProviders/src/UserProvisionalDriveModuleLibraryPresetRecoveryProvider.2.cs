/*
 * Keeps a provisional copy of a drive module library preset in LiteDB and can promote it to the
 * stored preset. Store arms a one-shot timer. ProvisionalSave checks the preset with a guard and
 * then writes the provisional record. Commit writes the preset itself and marks the provisional
 * record unaltered. Writes are serialized on _syncObject. After Delete, saves and commits write
 * nothing, and after Dispose the public methods do nothing.
 */
using Daltetia.Host.Infrastructure;
using System;
using System.ComponentModel.Composition;
using System.Threading;
namespace Daltetia.ModuleConfig.Providers {
    internal sealed class UserProvisionalDriveModuleLibraryPresetRecoveryProvider
        : IProvisionalDriveModuleLibraryPresetRecoveryProvider, 
            IDisposable {
        internal LiteDbConnection _connection;
        internal ExportFactory<RepoUniversalGuard> UniversalGuardFactory { get; set; }
        /// <summary>
        /// Lock shared by Commit, ProvisionalSave, Delete and Dispose, so a save never overlaps a
        /// delete or a commit.
        /// </summary>
        internal object _syncObject;
        internal Timer _autoSaveTimer;
        /// <summary>
        /// _isDeleted is set only by Delete, inside the lock; _isDisposed turns Commit, Store and
        /// Delete into no-ops.
        /// </summary>
        private bool _isDeleted, _isDisposed;
        /// <summary>
        /// Created on the first ProvisionalSave, reused by later saves and released in Dispose.
        /// </summary>
        private ExportLifetimeContext<RepoUniversalGuard> _guardEx;
        public DateTime UpdatedOn { get; internal set; }
        public IDriveModuleLibraryPreset Preset { get; internal set; }
        public bool IsAltered { get; internal set; }
        public void Commit() {
            if (_isDisposed) return;
            lock (_syncObject) {
                if (_isDeleted) {
                    return;
                }
                RetrieveDriveModulePresetProvider provider = 
                    new RetrieveDriveModulePresetProvider();
                DriveModuleLibraryPreset preset = provider.Fetch(_connection, Preset.Id);
                UpdateDriveModulePresetProvider cmd = new UpdateDriveModulePresetProvider();
                cmd.Update(_connection, (DriveModuleLibraryPreset)Preset);
                // Once the preset is written, the provisional record is marked unaltered and
                // stamped with the local time of the commit.
                ProvisionalPresetLiteDb livePreset = _connection.ProvisionalPresets.FindById(Preset.Id);
                livePreset.IsAltered = false;
                livePreset.UpdatedOn = DateTime.Now;
                _connection.ProvisionalPresets.Update(livePreset);
            }
        }
        public void Store() {
            if (_isDisposed) return;
            // Schedules one firing 1000 ms ahead with no period. Calling again within that second
            // pushes the firing back, so a burst of calls leads to a single firing.
            _autoSaveTimer.Change(1000, Timeout.Infinite);
        }
        internal void ProvisionalSave(Object state) {
            lock (_syncObject) {
                if (_isDeleted) {
                    return;
                }
                // Disarms the timer before writing; a later Store call re-arms it.
                _autoSaveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                RetrieveDriveModulePresetProvider provider =
                    new RetrieveDriveModulePresetProvider();
                var preset = provider.Fetch(_connection, Preset.Id);
                if (_guardEx == null) {
                    _guardEx = UniversalGuardFactory.CreateExport();
                }
                // If the guard's Assert throws, the method returns without writing, and the
                // previous provisional record stays as it was.
                try {
                    _guardEx.Value.Assert(Preset, "Preset");
                } catch (Exception) {
                    return;
                }
                UpdateProvisionalPresetProvider cmd = new UpdateProvisionalPresetProvider();
                cmd.Update(_connection, (DriveModuleLibraryPreset)Preset);
            }
        }
        public void Delete() {
            if (_isDisposed) return;
            lock (_syncObject) {
                _isDeleted = true;
                _autoSaveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // The flag set above makes later Commit and ProvisionalSave calls return without
                // writing to the record removed here.
                _connection.ProvisionalPresets.Delete(Preset.Id);
            }
        }
        private void Dispose(bool disposing) {
            if (!_isDisposed) {
                if (disposing) {
                    _autoSaveTimer.DisposeOf();
                    // The empty lock waits for any save, commit or delete that holds it to finish
                    // before the guard export is disposed.
                    lock (_syncObject) { }
                    _guardEx?.Dispose();
                }
                _isDisposed = true;
            }
        }
        public void Dispose() {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
