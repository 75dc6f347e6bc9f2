/*
 * Keeps a provisional copy of a library preset in a LiteDB connection and lets it be saved later,
 * committed or deleted. Store checks authorization and arms a one-shot timer; ProvisionalSave
 * writes the provisional record if the guard accepts the preset, and Commit writes the preset
 * itself and marks the provisional record as not altered. Every database write happens under
 * _syncObject, and _isDeleted turns later saves and commits into no-ops. The connection, lock
 * object, timer and Preset are set outside the constructor and must exist before any member is
 * called.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.Security;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// 資材化データを扱うデータベースを参照しての一時保存を行う
    /// </summary>
    sealed class OemProvisionalDriveModuleLibraryPresetRecoveryProvider
        : IProvisionalDriveModuleLibraryPresetRecoveryProvider, IDisposable
    {
        /// <summary>
        /// All three internal fields are dereferenced without checks, so they must be assigned
        /// before Store, Commit, ProvisionalSave or Delete is called.
        /// </summary>
        internal LiteDbConnection _connection;
        internal object _syncObject;

        internal System.Threading.Timer _autoSaveTimer;
        
        bool _isDeleted;

        /// <summary>
        /// Used by ProvisionalSave to create the guard export once; that export is released in
        /// Dispose.
        /// </summary>
        ExportFactory<RepoUniversalGuard> _universalGuardFactory;

        public OemProvisionalDriveModuleLibraryPresetRecoveryProvider(
            ExportFactory<RepoUniversalGuard> universalGuardFactory
        )
        {
            _universalGuardFactory = universalGuardFactory;
        }
        /// <summary>
        /// オーストーリー問題
        /// </summary>
        /// <exception cref="UnauthorizedAccessException"></exception>
        void AssertAuthorization()
        {
            // オーストーリー
            var p = (CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Oem);
            // The preset's AccountId is the one copied from the source device's OEM brand id when
            // the preset was built.
            var c = (Preset.Authorisation.AccountId == _connection.Info.AccountId);
            
            // The non-short-circuit & evaluates both checks; both must hold, so an OEM user whose
            // account does not match is still refused.
            if ((p & c) == false)
            {                
                // Data records the database path, the user type and both account ids, so the
                // exception shows which of the two checks failed.
                var knownException = new UnauthorizedAccessException(Properties.Resources.InsufficientsRights);
                knownException.Data.Add(Properties.Resources.DbFileName, _connection?.Path);
                knownException.Data.Add(Properties.Resources.IsOemUserViolation, $"{p} {CurrentUserSecuityPrincipal.UserType}");
                knownException.Data.Add(Properties.Resources.AccounIdMatchViolation, $"{c} {Preset.Authorisation.AccountId}={_connection.Info.AccountId}");
                throw knownException;
            }
        }

        /// <summary>
        /// プリセット記憶された日時を取得する。プリセットの最終更新日時とする。初期値は DateTime#MinValue。
        /// メモリ上プリセットが現行であれば処理を行う必要が無い
        /// </summary>
        public DateTime UpdatedOn { get; internal set; }

        /// <summary>
        /// 一時データベースのみに存在するプリセットデータ
        /// </summary>
        public IDriveModuleLibraryPreset Preset { get; internal set; }

        /// <summary>
        /// プリセットが変更されたか, 直近に新規調製して保存したかどうか. 資材化済みはfalse. 初期値はtrue
        /// IsAltered==trueで保存回避を行わない
        /// </summary>
        public bool IsAltered { get; internal set; }


        /// <summary>
        /// 一時保存されている資材化データを最終的に確定する。確定が行われないまま終了すると復活する可能性がある。
        /// </summary>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public void Commit()
        {            
            // オーストーリー
            AssertAuthorization();

            // Authorization is checked before the lock; the lock then makes the write and the
            // deleted check happen together with respect to Delete and ProvisionalSave.
            lock (_syncObject)
            {
                // After Delete, a commit quietly does nothing.
                if (_isDeleted) { return; }
                var dapPresetProvider = new RetrieveDriveModulePresetProvider();
                var old = dapPresetProvider.Fetch(_connection, Preset.Id);

                var updater = new UpdateDriveModulePresetProvider();
                updater.Update(_connection, (DriveModuleLibraryPreset)Preset);

                // コネクションオフ時には発火しないが一応書く
                // provisionalmap 必要な処理
                var data = _connection.ProvisionalPresets.FindById(Preset.Id);
                // Clearing IsAltered and stamping the current time on the provisional record mark
                // that this snapshot has been written to the preset store.
                data.IsAltered = false;
                data.UpdatedOn = DateTime.Now;
                _connection.ProvisionalPresets.Update(data);
            }

        }

        /// <summary>
        /// プリセットそのものを保存する
        /// </summary>        
        public void Store()
        {
            // オーストーリー
            AssertAuthorization();

            // Due time 1000 ms with period -1 fires once; a further Store within that second moves
            // the single firing back, so a burst of calls leads to one firing.
            _autoSaveTimer.Change(1000, -1);
            return;
        }

        /// <summary>
        /// コネクションオフ時の実際の保存メソッド
        /// </summary>
        /// <param name="state"></param>
        internal void ProvisionalSave(object state)
        {
            // The guard export is created on the first save, outside the lock, and reused
            // afterwards.
            if(_guardExport == null)
            {
                _guardExport = _universalGuardFactory.CreateExport();
            }

            lock (_syncObject)
            {
                // After Delete, a pending timer callback writes nothing.
                if (_isDeleted) { return; }

                // 機器オンライン等のタイミングでこの論理によりDB更新を?止
                _autoSaveTimer.Change(-1, -1);

                var dapPresetProvider = new RetrieveDriveModulePresetProvider();
                var old = dapPresetProvider.Fetch(_connection, Preset.Id);

                try
                {
                    // If the guard rejects the preset by throwing, the method returns and the
                    // provisional record is left as it was.
                    _guardExport.Value.Assert(Preset, nameof(Preset));
                }
                catch (Exception)
                {
                    return;
                }

                var updater = new UpdateProvisionalPresetProvider();
                // The provisional store is written here, not the preset store that Commit updates.
                updater.Update(_connection, (DriveModuleLibraryPreset)Preset);
            }
        }

        /// <summary>
        /// プリセットの一時的なスナップショットデータを削除する
        /// </summary>
        public void Delete()
        {
            lock (_syncObject)
            {
                // The flag is set under the same lock that Commit and ProvisionalSave check, so
                // once this block ends neither of them writes again.
                _isDeleted = true;
                _autoSaveTimer.Change(-1, -1);
                // Removes the provisional record by the preset's Id; the preset store that Commit
                // writes to is not touched.
                _connection.ProvisionalPresets.Delete(Preset.Id);
            }            
        }


        #region IDisposable Support
        private bool disposedValue = false;
        private ExportLifetimeContext<RepoUniversalGuard> _guardExport;

        /// <summary>
        /// The disposedValue flag makes repeated calls harmless; only the guard export is released
        /// here.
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
