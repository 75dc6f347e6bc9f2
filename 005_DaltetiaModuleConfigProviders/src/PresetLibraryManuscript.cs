/*
 * Holds the details of one opened preset library; values can be set only inside the assembly, and
 * disposing it closes its database connection.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
  internal sealed class PresetLibraryManuscript : IPresetLibraryManuscript
  {
    public Guid RepositoryId { get; internal set; }
    public string FilePath { get; internal set; }
    public IDriveModulePresetLibraryConnection Source { get; internal set; }
    public LiteDB.ILiteDatabase Connection { get; internal set; }
    public string RepositoryName { get; internal set; }
    public string VersionNo { get; internal set; }
    public string CompanyName { get; internal set; }


    public void Dispose()
    {
      // Null-conditional, so a manuscript without a connection can be disposed without error.
      Connection?.Dispose();
    }
  }
}
