/*
 * Forwards a ListBox's selection changes to one of three bindable commands, chosen by how many
 * items are selected after the change. The handler is hooked up when the behavior attaches and
 * removed when it detaches, so the commands fire only while it is attached. No selection passes
 * null, one passes that item, and two or more pass a new list of every selected item in the
 * ListBox's own order.
 */
using Prism.Commands;
using Daltetia.Devices.Explorer.Module.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daltetia.Devices.Explorer.Module
{
    internal sealed class ListBoxMultiSelectBehavior : Behavior<ListBox>
    {
        public static readonly DependencyProperty NoItemsSelectedCommandProperty = DependencyProperty.Register(nameof(NoItemsSelectedCommand), typeof(ICommand), typeof(ListBoxMultiSelectBehavior));
        public static readonly DependencyProperty OneItemSelectedCommandProperty = DependencyProperty.Register(nameof(OneItemSelectedCommand), typeof(DelegateCommand<DeviceViewModelBase>), typeof(ListBoxMultiSelectBehavior));
        public static readonly DependencyProperty MultipleItemsSelectedCommandProperty = DependencyProperty.Register(nameof(MultipleItemsSelectedCommand), typeof(DelegateCommand<List<DeviceViewModelBase>>), typeof(ListBoxMultiSelectBehavior));

        public ICommand NoItemsSelectedCommand
        {
            get { return (ICommand)GetValue(NoItemsSelectedCommandProperty); }
            set { SetValue(NoItemsSelectedCommandProperty, value); }
        }
        public DelegateCommand<DeviceViewModelBase> OneItemSelectedCommand
        {
            get { return (DelegateCommand<DeviceViewModelBase>)GetValue(OneItemSelectedCommandProperty); }
            set { SetValue(OneItemSelectedCommandProperty, value); }
        }
        public DelegateCommand<List<DeviceViewModelBase>> MultipleItemsSelectedCommand
        {
            get { return (DelegateCommand<List<DeviceViewModelBase>>)GetValue(MultipleItemsSelectedCommandProperty); }
            set { SetValue(MultipleItemsSelectedCommandProperty, value); }
        }

        private void Listbox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // The count is read after the change, so deselecting the second of two items leaves 1
            // and calls OneItemSelectedCommand with the item that remains.
            switch (AssociatedObject.SelectedItems.Count)
            {
                case 0:
                    NoItemsSelectedCommand?.Execute(null);
                    break;
                case 1:
                    // Each selected item is cast to DeviceViewModelBase, so an item of any other
                    // type makes the cast throw.
                    OneItemSelectedCommand?.Execute((DeviceViewModelBase)AssociatedObject.SelectedItem);
                    break;
                default:
                    // The list is built only when a command is bound; with none bound, a selection
                    // of two or more items does nothing.
                    if (MultipleItemsSelectedCommand != null)
                    {
                        List<DeviceViewModelBase> result = new List<DeviceViewModelBase>();
                        foreach (Object selectedItem in AssociatedObject.SelectedItems)
                        {
                            result.Add((DeviceViewModelBase)selectedItem);
                        }
                        MultipleItemsSelectedCommand.Execute(result);
                    }
                    break;
            }
        }

        protected override void OnAttached()
        {
            AssociatedObject.SelectionChanged += Listbox_SelectionChanged;
        }
        protected override void OnDetaching()
        {
            // Unsubscribing stops the ListBox from calling into this behavior once it is detached.
            AssociatedObject.SelectionChanged -= Listbox_SelectionChanged;
        }
    }
}
