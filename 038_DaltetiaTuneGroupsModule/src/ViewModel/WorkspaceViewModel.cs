using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Groups.Module.Providers;
using Prism.Events;
using Prism.Mvvm;

namespace Daltetia.Tune.Groups.Module.ViewModel
{
    /// <summary>
    /// The groups workspace ("Tune.Groups.Workspace"): the mixer of the activated groups, or the
    /// selected group's EQ, members and colour. The mixer strips are started with the runtime's
    /// groups when the workspace is made, so the shell's add-group request, published after it
    /// navigates here, activates the next group in the pool.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class WorkspaceViewModel : BindableBase, IDisposable
    {
        private readonly IEventAggregator _eva;
        private readonly GroupsSupervisorProvider _groups;
        private readonly ActivatedGroupsObservableCollection _strips;
        private readonly GroupEqViewModelFactory _eqFactory;
        private readonly GroupViewModelProvider _groupViewModels;
        private readonly DriveModulesObserverProvider _modulesObserver;
        private readonly ExportFactory<IInputChannelTitleObserver> _titleObserverFactory;
        private readonly ILayerModelFactory _layers;
        private readonly ReadOnlyObservableCollection<ColorInfo> _colours;
        private readonly SubscriptionToken _mixerToken;
        private readonly SubscriptionToken _selectedToken;
        private PrototypeQuantsTranform _quants;
        private bool _isMixerShown;
        private MixerState _mixerState;
        private GroupModel _selectedGroup;
        private GroupEqViewModel _groupEq;
        private GroupMembershipViewModel _membership;
        private GroupColourPickerViewModel _colourPicker;

        [ImportingConstructor]
        internal WorkspaceViewModel(IEventAggregator eva, GroupsSupervisorProvider groups, ActivatedGroupsObservableCollection strips,
            GroupEqViewModelFactory eqFactory, GroupViewModelProvider groupViewModels, DriveModulesObserverProvider modulesObserver,
            [Import("input.channel.button.title.observer.1")] ExportFactory<IInputChannelTitleObserver> titleObserverFactory,
            ILayerModelFactory layers)
        {
            _eva = eva;
            _groups = groups;
            _strips = strips;
            _eqFactory = eqFactory;
            _groupViewModels = groupViewModels;
            _modulesObserver = modulesObserver;
            _titleObserverFactory = titleObserverFactory;
            _layers = layers;

            // The offered colours are the groups' default colours, in group-number order.
            _colours = new ReadOnlyObservableCollection<ColorInfo>(new ObservableCollection<ColorInfo>(
                GroupId.All.Select(id => GroupPresentation.DefaultFor(id).Color).Distinct().Select(c => new ColorInfo(c, c))));

            _strips.CollectionChanged = (s, e) => MixerState = _strips.GetMixerState();
            _strips.Start(_groups.Groups.Values.ToDictionary(g => g, g => new GroupMixerStripViewModel(g)), ReturnToPool);
            MixerState = _strips.GetMixerState();

            _mixerToken = _eva.GetEvent<ShowGroupMixerEvent>().Subscribe(() => IsMixerShown = true, keepSubscriberReferenceAlive: true);
            _selectedToken = _eva.GetEvent<GroupSelectedEvent>().Subscribe(Select, keepSubscriberReferenceAlive: true);
        }

        public ObservableCollection<MixerStripViewModelBase> MixerStrips => _strips.GetObservableCollection();

        public MixerState MixerState
        {
            get => _mixerState;
            private set => SetProperty(ref _mixerState, value);
        }

        /// <summary>True while the mixer is shown; a selected group shows its own panels instead.</summary>
        public bool IsMixerShown
        {
            get => _isMixerShown;
            private set => SetProperty(ref _isMixerShown, value);
        }

        public GroupModel SelectedGroup
        {
            get => _selectedGroup;
            private set => SetProperty(ref _selectedGroup, value);
        }

        public GroupEqViewModel GroupEq
        {
            get => _groupEq;
            private set => SetProperty(ref _groupEq, value);
        }

        public GroupMembershipViewModel Membership
        {
            get => _membership;
            private set => SetProperty(ref _membership, value);
        }

        public GroupColourPickerViewModel ColourPicker
        {
            get => _colourPicker;
            private set => SetProperty(ref _colourPicker, value);
        }

        private void Select(GroupModel group)
        {
            var panels = _groupViewModels.Get(group, _modulesObserver, _titleObserverFactory, _colours);
            _quants ??= new PrototypeQuantsTranform(_layers.FetchPrototype());
            SelectedGroup = group;
            Membership = panels.Item1;
            ColourPicker = panels.Item2;
            GroupEq = _eqFactory.Create(group, _quants);
            IsMixerShown = false;
        }

        /// <summary>
        /// A strip's remove command: the group loses its members and values and is deactivated. When
        /// no group is left activated, the shell is told that all groups are back in the pool.
        /// </summary>
        private void ReturnToPool(GroupModel group)
        {
            group.ClearForReturnToPool();
            group.IsActivated = false;
            if (!_groups.Groups.Values.Any(g => g.IsActivated))
                _eva.GetEvent<AllGroupsReturnedToPoolEvent>().Publish();
        }

        public void Dispose()
        {
            _eva.GetEvent<ShowGroupMixerEvent>().Unsubscribe(_mixerToken);
            _eva.GetEvent<GroupSelectedEvent>().Unsubscribe(_selectedToken);
            _strips.Dispose();
        }
    }
}
