using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Prism.Commands;
using Prism.Mvvm;

namespace Daltetia.Tune.Groups.Module.ViewModel
{
    /// <summary>
    /// One strip of the group mixer (ActivatedGroupsObservableCollection sorts strips by Name,
    /// GroupNumber and Subject.MixerPosition).
    /// </summary>
    public abstract class MixerStripViewModelBase : BindableBase
    {
        protected MixerStripViewModelBase(GroupModel subject)
        {
            Subject = subject ?? throw new ArgumentNullException(nameof(subject));
        }

        public GroupModel Subject { get; }

        public string Name => Subject.Name;

        public int GroupNumber => Subject.GroupNumber;
    }

    /// <summary>
    /// The strip of a group whose members take part (the mixer keeps one per group and shows it
    /// while the group participates).
    /// </summary>
    public sealed class GroupMixerStripViewModel : MixerStripViewModelBase
    {
        public GroupMixerStripViewModel(GroupModel subject) : base(subject)
        {
        }
    }

    /// <summary>
    /// Placeholder strip of a group with no participating members; it offers only the group's removal.
    /// </summary>
    public sealed class NoMembersMixerStripViewModel : MixerStripViewModelBase
    {
        public NoMembersMixerStripViewModel(GroupModel subject, Action<GroupModel> publishRemoveGroup) : base(subject)
        {
            RemoveGroupCommand = new DelegateCommand(() => publishRemoveGroup?.Invoke(Subject));
        }

        public ICommand RemoveGroupCommand { get; }
    }

    /// <summary>Colour offered by the group colour picker.</summary>
    public sealed class ColorInfo
    {
        public ColorInfo(string name, string color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; }

        /// <summary>The colour as GroupModel.Color holds it.</summary>
        public string Color { get; }
    }

    /// <summary>Lets the user pick the group's colour from the offered colours.</summary>
    public sealed class GroupColourPickerViewModel : BindableBase
    {
        public GroupColourPickerViewModel(GroupModel subject, ReadOnlyObservableCollection<ColorInfo> colors)
        {
            Subject = subject;
            Colors = colors;
        }

        public GroupModel Subject { get; }

        public ReadOnlyObservableCollection<ColorInfo> Colors { get; }

        public string SelectedColor
        {
            get => Subject.Color;
            set
            {
                if (Subject.Color == value) return;
                Subject.Color = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>The group's members as the membership panel shows them.</summary>
    public sealed class GroupMembershipViewModel : BindableBase
    {
        public GroupMembershipViewModel(GroupModel subject, DriveModulesObserverProvider modulesObserver, ExportFactory<IInputChannelTitleObserver> titleObserverFactory)
        {
            Subject = subject;
            ModulesObserver = modulesObserver;
            TitleObserverFactory = titleObserverFactory;
        }

        public GroupModel Subject { get; }

        public DriveModulesObserverProvider ModulesObserver { get; }

        public ExportFactory<IInputChannelTitleObserver> TitleObserverFactory { get; }

        public int MemberCount => Subject.MemberCount;
    }
}
