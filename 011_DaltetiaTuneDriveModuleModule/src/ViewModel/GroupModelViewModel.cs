/*
 * Exposes one group model to WPF bindings. Name, Color and GroupNumber are read straight from the
 * model, and the model's name and color change events are raised again as PropertyChanged so that
 * bound views refresh. The remove command takes the group out of the channel's membership and
 * detaches both handlers, which ends the link to the model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using DataTemplate = System.Windows.DataTemplate;
using IRegion = Prism.Regions.IRegion;
using Keyboard = System.Windows.Input.Keyboard;
using ListBox = System.Windows.Controls.ListBox;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using TextBoxBase = System.Windows.Controls.Primitives.TextBoxBase;
using Transform = System.Windows.Media.Transform;
using UIElement = System.Windows.UIElement;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    class GroupModelViewModel : BindableBase
    {
        private readonly ICommand removeFromGroupCommand;
        GroupModel _groupModel;

        public GroupModelViewModel(GroupModel groupModel, InputChannelGroupMembership groupMembership)
        {
            _groupModel = groupModel;
            groupModel.NameChanged += NameChanged;
            groupModel.ColorChanged += ColorChanged;

            // Removal is by group number. Unsubscribing afterwards stops the model from keeping
            // this view model alive through its events, and from raising events into it once it
            // has left the group.
            removeFromGroupCommand = new DelegateCommand(() =>
            {
                groupMembership.Remove(groupModel.GroupNumber);
                groupModel.NameChanged -= NameChanged;
                groupModel.ColorChanged -= ColorChanged;
            });
        }

        private void ColorChanged(object sender, GroupColorChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Color));
        }

        private void NameChanged(object sender, GroupNameChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Name));
        }

        /// <summary>
        /// These getters keep no copy of the model's values, so naming the property in
        /// PropertyChanged is enough for bindings to fetch the new value.
        /// </summary>
        public string Color => _groupModel.Color;

        public string Name => _groupModel.Name;
        
        public int GroupNumber => _groupModel.GroupNumber;

        public ICommand RemoveFromGroupCommand => removeFromGroupCommand;
    }
}
