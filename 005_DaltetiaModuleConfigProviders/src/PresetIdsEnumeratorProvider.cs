/*
 * Lists the ids of all presets inside a folder, including those in nested subfolders, by searching
 * depth-first.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Daltetia.ModuleConfig.Providers
{

  /// <summary>
  /// Used to walk a folder looking for presets
  /// </summary>
  public sealed class PresetIdsEnumeratorProvider
  {
    /// <summary>
    /// Folders are searched recursively in SubItems order, and each id is produced only when the
    /// caller asks for the next item.
    /// </summary>
    public IEnumerable<int> GetEnumerator(Folder folder)
    {
      foreach (var item in folder.SubItems)
      {
        var preset = item as DriveModulePresetInfo;
        if (preset != null)
          yield return preset.Id;
        else
        {
          var subFolder = item as Folder;
          if (subFolder != null)
          {
            foreach (var id in this.GetEnumerator(subFolder))
              yield return id;
          }
        }
      }

    }
  }

}
