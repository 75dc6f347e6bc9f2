/*
 * Caches folder level view models per library provider, together with their MEF export lifetimes,
 * so levels can be handed out again and their exports disposed when they are dropped. Add appends
 * a level under its library, and TryGet returns the cached values. The two Remove overloads
 * dispose the lifetimes they take out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
  internal sealed class LevelsCacheProvider
  {
    private Dictionary<IUserDriveModulePresetLibraryProvider, List<ExportLifetimeContext<FolderLevelViewModel>>> _items;

    /// <summary>
    /// Returns a new list of the cached values, so callers that change it do not alter the cache;
    /// an unknown library gives null and false.
    /// </summary>
    public bool TryGet(IUserDriveModulePresetLibraryProvider forLibrary, out List<FolderLevelViewModel> cachedLevels)
    {
      List<ExportLifetimeContext<FolderLevelViewModel>> lifetimeContextList;
      if (this._items.TryGetValue(forLibrary, out lifetimeContextList))
      {
        cachedLevels = lifetimeContextList.Select<ExportLifetimeContext<FolderLevelViewModel>, FolderLevelViewModel>(i => i.Value).ToList<FolderLevelViewModel>();
        return true;
      }
      cachedLevels = null;
      return false;
    }

    /// <summary>
    /// The first level for a library creates its list, and later ones are appended in order.
    /// </summary>
    public void Add(IUserDriveModulePresetLibraryProvider forLibrary, ExportLifetimeContext<FolderLevelViewModel> newLevel)
    {
      List<ExportLifetimeContext<FolderLevelViewModel>> lifetimeContextList;
      if (this._items.TryGetValue(forLibrary, out lifetimeContextList))
      {
        lifetimeContextList.Add(newLevel);
      }
      else
      {
        List<ExportLifetimeContext<FolderLevelViewModel>> newLifetimeContextList = new List<ExportLifetimeContext<FolderLevelViewModel>>(new ExportLifetimeContext<FolderLevelViewModel>[1]
        {
          newLevel
        });
        this._items.Add(forLibrary, newLifetimeContextList);
      }
    }

    /// <summary>
    /// Matches cached lifetimes whose Value equals one of the given levels, takes them out of the
    /// library's list and disposes them. The library key stays even if its list ends up empty.
    /// </summary>
    public void Remove(
      List<LevelItemViewModelBase> levels,
      IUserDriveModulePresetLibraryProvider forLibrary)
    {
      List<ExportLifetimeContext<FolderLevelViewModel>> source;
      if (!this._items.TryGetValue(forLibrary, out source))
        return;
      List<ExportLifetimeContext<FolderLevelViewModel>> list = source.Join<ExportLifetimeContext<FolderLevelViewModel>, LevelItemViewModelBase, LevelItemViewModelBase, ExportLifetimeContext<FolderLevelViewModel>>(levels, cachedItem => cachedItem.Value, level => level, (cachedItem, level) => cachedItem).ToList<ExportLifetimeContext<FolderLevelViewModel>>();
      source.RemoveAll(new Predicate<ExportLifetimeContext<FolderLevelViewModel>>(list.Contains));
      list.ForEach(i => i.Dispose());
    }

    /// <summary>
    /// Disposes every cached lifetime of the library and drops its entry; an unknown library is
    /// ignored.
    /// </summary>
    public void Remove(IUserDriveModulePresetLibraryProvider library)
    {
      List<ExportLifetimeContext<FolderLevelViewModel>> lifetimeContextList;
      if (!this._items.TryGetValue(library, out lifetimeContextList))
        return;
      lifetimeContextList.ForEach(i => i.Dispose());
      this._items.Remove(library);
    }

    public LevelsCacheProvider() => this._items = new Dictionary<IUserDriveModulePresetLibraryProvider, List<ExportLifetimeContext<FolderLevelViewModel>>>();
  }
}
