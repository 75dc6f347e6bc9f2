/*
 * Caches one membership view model and one colour picker view model per group model; both are
 * built together on the first request and the same pair is returned afterwards. It is exported as
 * a single shared instance, so all importers see the same cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

using Prism.Mvvm;

using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Groups.Module.ViewModel;

namespace Daltetia.Tune.Groups.Module.Providers {

  [Export(typeof(GroupViewModelProvider))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public sealed class GroupViewModelProvider : BindableBase {

    /// <summary>
    /// Keys use GroupModel equality, and nothing here removes entries, so each pair lives as long
    /// as the provider.
    /// </summary>
    private readonly ConcurrentDictionary<GroupModel, Tuple<GroupMembershipViewModel, GroupColourPickerViewModel>>
      _groups;

    public GroupViewModelProvider() {
      _groups = new ConcurrentDictionary<GroupModel, Tuple<GroupMembershipViewModel, GroupColourPickerViewModel>>();
    }

    public Tuple<GroupMembershipViewModel, GroupColourPickerViewModel> Get(GroupModel groupModel,
      DriveModulesObserverProvider modulesObserver,
      ExportFactory<IInputChannelTitleObserver> titleObserverFactory,
      ReadOnlyObservableCollection<ColorInfo> filterableColors) {

      Tuple<GroupMembershipViewModel, GroupColourPickerViewModel> value;

      // On a hit, the observer, factory and colour arguments are ignored; only the first call for
      // a group decides them.
      if (_groups.TryGetValue(groupModel, out value))
        return value;

      var membershipViewModel = new GroupMembershipViewModel(groupModel, modulesObserver, titleObserverFactory);
      var colourPickerViewModel = new GroupColourPickerViewModel(groupModel, filterableColors);

      value = Tuple.Create(membershipViewModel, colourPickerViewModel);
      _groups[groupModel] = value;

      return value;
    }
  }
}
