/*
 * Holds a preset being edited and saves it to its provisional copy. `Store` arms a one-second
 * timer whose callback, `ProvisionalSave`, checks the preset with a guard and then writes it.
 * `Commit` writes the preset to the main collection and clears the provisional copy's `IsAltered`
 * flag. `Delete` stops autosaving and removes the copy. Saves, commits and deletes run under
 * `_syncObject`. Once `_isDeleted` is set, later saves and commits do nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using Daltetia.Host.Infrastructure;

namespace Daltetia.ModuleConfig.Providers {
  sealed class UserProvisionalDriveModuleLibraryPresetRecoveryProvider : IProvisionalDriveModuleLibraryPresetRecoveryProvider, IDisposable {

	internal LiteDbConnection _connection;
	internal Object _syncObject;
	internal Timer _autoSaveTimer;
	Boolean _isDeleted;
	Boolean _isDisposed;
	internal ExportFactory<RepoUniversalGuard> UniversalGuardFactory { get; set; }
	/// <summary>
	/// Created on the first autosave and reused after that; disposed with the provider.
	/// </summary>
	ExportLifetimeContext<RepoUniversalGuard> _guardEx;

	public DateTime UpdatedOn { get; internal set; }

	public IDriveModuleLibraryPreset Preset { get; internal set; }

	public Boolean IsAltered { get; internal set; }

	public void Commit() 
	{
		if (_isDisposed)
			return;

		lock (this._syncObject) {
		  if (this._isDeleted) {
			  return;
		  }

		  var currentPreset = new RetrieveDriveModulePresetProvider().Fetch(_connection, this.Preset.Id);
			var up = new UpdateDriveModulePresetProvider();
		  up.Update(_connection, (DriveModuleLibraryPreset)this.Preset);
		  var nacent = this._connection.ProvisionalPresets.FindById(this.Preset.Id);
		  nacent.IsAltered = false;
		  nacent.UpdatedOn = DateTime.Now;
		  this._connection.ProvisionalPresets.Update(nacent);
		}
	}

	public void Store() 
	{
		if (_isDisposed)
			return;

		// Each call resets the due time to 1000 ms with no period. A burst of calls therefore
		// produces one save, one second after the last call.
		this._autoSaveTimer.Change(1000, -1);
	}

	internal void ProvisionalSave(Object state) 
	{
		lock(this._syncObject) {

		  if (this._isDeleted) {
			  return;
		  }

		  // Disarms the timer before saving, so the timer is idle again after a single save.
		  this._autoSaveTimer.Change(-1, -1);//Stop loop
		  var currentPreset = new RetrieveDriveModulePresetProvider().Fetch(_connection, this.Preset.Id);
		  if (_guardEx == null)
		  {
			  _guardEx = UniversalGuardFactory.CreateExport();
		  }
		  try
		  {
			  _guardEx.Value.Assert(Preset, "Preset");
		  }
		  catch (Exception)
		  {
			  // If the guard rejects the preset, this save is skipped without an error; the next
			  // `Store` tries again.
			  return;
		  }

		  //Update Nacent copy
		  var up = new UpdateProvisionalPresetProvider();
		  up.Update(_connection, (DriveModuleLibraryPreset)this.Preset);
		}

	}

	public void Delete() 
	{
		if (_isDisposed)
			return;

		lock(this._syncObject) {
		  this._isDeleted = true;
		  this._autoSaveTimer.Change(-1, -1);//Stop loop
		  this._connection.ProvisionalPresets.Delete(this.Preset.Id);
		}
	}

	void Dispose(Boolean disposing) 
	{
		if (!this._isDisposed) {
		  // If disposing equals true, dispose all managed
		  // and unmanaged resources.
		  if(disposing) {
			  this._autoSaveTimer.DisposeOf();
			// Taking the lock and releasing it at once waits for any save or commit already in
			// progress before the guard is disposed.
			lock (this._syncObject) {
			}

		        _guardEx?.Dispose();
			
		  }
		 
		  // Note disposing has been done.
		  this._isDisposed = true;
		}
  
	}

	public void Dispose() 
	{
		// Dispose of unmanaged resources.
		this.Dispose(true);
		GC.SuppressFinalize(this);
	   }
  }
}
