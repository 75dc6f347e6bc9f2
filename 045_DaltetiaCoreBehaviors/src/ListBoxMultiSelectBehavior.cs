/*
 * Forwards each SelectionChanged of the attached ListBox to a bound command, reading the selection
 * as it stands after the change instead of the added or removed items in the event arguments. The
 * handler is hooked in OnAttached and unhooked in OnDetaching, so it fires only while the
 * behaviour is attached. For example, clicking A fires OneItemSelectedCommand with A,
 * ctrl-clicking B then fires MultipleItemsSelectedCommand with A and B, and clearing the selection
 * fires NoItemsSelectedCommand with null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daltetia.Core.Behaviors
{
    /// <summary>
    /// Turns ListBox selection changes into one of three commands, chosen by how many items are
    /// selected after each change: none, one item (passed as T) or several (a new List of T).
    /// </summary>
    public class ListBoxMultiSelectBehavior<T> : Behavior<ListBox>
    {
        /// <summary>
        /// Registered without metadata, so each command defaults to null and a case with no bound
        /// command is skipped without error.
        /// </summary>
        public static readonly DependencyProperty NoItemsSelectedCommandProperty = DependencyProperty.Register(nameof(NoItemsSelectedCommand), typeof(ICommand), typeof(ListBoxMultiSelectBehavior<T>));
        public static readonly DependencyProperty OneItemSelectedCommandProperty = DependencyProperty.Register(nameof(OneItemSelectedCommand), typeof(ICommand), typeof(ListBoxMultiSelectBehavior<T>));
        public static readonly DependencyProperty MultipleItemsSelectedCommandProperty = DependencyProperty.Register(nameof(MultipleItemsSelectedCommand), typeof(ICommand), typeof(ListBoxMultiSelectBehavior<T>));

        public ICommand NoItemsSelectedCommand
        {
            get { return (ICommand)GetValue(NoItemsSelectedCommandProperty); }
            set { SetValue(NoItemsSelectedCommandProperty, value); }
        }

        public ICommand OneItemSelectedCommand
        {
            get { return (ICommand)GetValue(OneItemSelectedCommandProperty); }
            set { SetValue(OneItemSelectedCommandProperty, value); }
        }

        public ICommand MultipleItemsSelectedCommand
        {
            get { return (ICommand)GetValue(MultipleItemsSelectedCommandProperty); }
            set { SetValue(MultipleItemsSelectedCommandProperty, value); }
        }

        private void Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Counted after the change, so shrinking a three-item selection down to one goes to
            // the one-item case, not the several-items case.
            switch (AssociatedObject.SelectedItems.Count)
            {
                case 0:
                    NoItemsSelectedCommand?.Execute(null);
                    break;
                case 1:
                    // With one item selected, SelectedItem is that item; a value that is not a T
                    // makes the cast throw.
                    OneItemSelectedCommand?.Execute((T)AssociatedObject.SelectedItem);
                    break;
                default:
                    // The list is built only when a command is bound, and a new one each time, in
                    // SelectedItems order.
                    if (MultipleItemsSelectedCommand != null)
                    {
                        var result = new List<T>();
                        foreach (object item in AssociatedObject.SelectedItems)
                        {
                            result.Add((T)item);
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
            AssociatedObject.SelectionChanged -= Listbox_SelectionChanged;
        }
    }
}
