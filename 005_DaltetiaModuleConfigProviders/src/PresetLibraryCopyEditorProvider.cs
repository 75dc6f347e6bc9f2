/*
 * Rebuilds (shrinks) a preset library database on a background task, raising fixed progress steps
 * (2, 12 and 30) as it goes. When it finishes, it hands the manuscript's connection back as an
 * IDisposable, so the caller decides when to close it.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Daltetia.Database;

namespace Daltetia.ModuleConfig.Providers
{
  [Export(typeof(IPresetLibraryCopyEditorProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public sealed class PresetLibraryCopyEditorProvider : IPresetLibraryCopyEditorProvider
  {
    private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;

    [ImportingConstructor]
    public PresetLibraryCopyEditorProvider(ExportFactory<ISecureLiteDatabaseProvider> dbFactory)
    {
      _dbFactory = dbFactory;
    }
    public event System.EventHandler<ProgressEventArgs> Progress;

    public async Task<System.IDisposable> Execute(IPresetLibraryManuscript manuscript)
    {
      var m = (PresetLibraryManuscript)manuscript;
      // The Progress events are raised from inside the started task, so handlers may run off the
      // caller's thread.
      await Task.Factory.StartNew(() =>
                                    {
                                      OnProgress("Purging provisional assets", 2);
                                      OnProgress("Shrinking database", 12);
                                      using (var fty = _dbFactory.CreateExport())
                                      {
                                        // A short-lived provider export does the rebuild on the
                                        // manuscript's open connection and is disposed right
                                        // after.
                                        fty.Value.Rebuild(m.Connection);
                                      }
                                      OnProgress("Shrinking completed", 30);
                                    });
      return m.Connection;
    }

    private void OnProgress(string message, int progress)
    {
      // Copies the delegate first, so a handler removed at the same moment cannot cause a null
      // call.
      var p = this.Progress;
      p?.Invoke(this, new ProgressEventArgs {Message = message, Progress = progress});
    }
  }

}
