/*
 * Finishes a library manuscript on a background task. The database is rebuilt through LiteDB's
 * Rebuild, and progress events are raised at 2, 12 and 30 percent along the way. The open
 * connection is returned as the disposable result, so the caller takes ownership of it.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using LiteDB;
using LiteDB.Engine;

namespace Daltetia.ModuleConfig.Providers
{
	[Export(typeof(IPresetLibraryCopyEditorProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class PresetLibraryCopyEditorProvider : IPresetLibraryCopyEditorProvider
    {
        public event EventHandler<ProgressEventArgs> Progress;

		public async Task<IDisposable> Execute(IPresetLibraryManuscript manuscript)
		{
			// A manuscript of any other implementation fails this cast with InvalidCastException.
			var m = (PresetLibraryManuscript)manuscript;
            // Progress handlers are invoked on the background task's thread, not on the caller's
            // thread.
            await Task.Factory.StartNew(() =>
            {
                Progress?.Invoke(this, new ProgressEventArgs { Message = "Purging provisional assets", Progress = 2 });
                Progress?.Invoke(this, new ProgressEventArgs { Message = "Shrinking database", Progress = 12 });
                m.Connection.Rebuild();
                Progress?.Invoke(this, new ProgressEventArgs { Message = "Shrinking completed", Progress = 30 });
            });
            // The connection is returned open; disposing it is left to whoever receives it.
            return m.Connection;
		}
	}

	internal sealed class PresetLibraryManuscript : IPresetLibraryManuscript, IDisposable
	{
		#region IPresetLibraryManuscript Members

        public Guid RepositoryId { get; internal set; }

		public string FilePath { get; internal set; }
		public IDriveModulePresetLibraryConnection Source { get; internal set; }
		public ILiteDatabase Connection { get; internal set; }

		public string RepositoryName { get; internal set; }
		public string VersionNo { get; internal set; }
		public string CompanyName { get; internal set; }

		#endregion

		#region IDisposable Members

		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "A singularity because this is an internal private class intended for use immediately after it has been created and not require the features as noted below to be report on by FXcop")]
        public void Dispose()
		{
            // Disposing releases only the connection, and it does nothing when no connection was
            // set.
            Connection?.Dispose();
		}

		#endregion
	}
}
