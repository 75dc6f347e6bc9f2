/*
 * Hosts the workspace session tree as a shared MEF part and uses the imported
 * WorkspaceSessionViewModel as its DataContext. Each time the control becomes visible, it notifies
 * the view model. A preview mouse-down on the tree walks up from the clicked element to its
 * TreeViewItem, then puts that item's SessionTreeItem into SelectedSessionItem and selects the
 * container. A click on the ScrollViewer itself clears both the view model's selection and the
 * tree's selection.
 */
using Daltetia.Cataloguing.ViewModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Daltetia.Cataloguing.View
{
    [Export("Sessions.Module.Workspace")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class WorkspaceSessionView : UserControl
    {
        /// <summary>
        /// Without a view model, DataContext stays unset, so both handlers do nothing and
        /// IsVisibleChanged is never subscribed.
        /// </summary>
        public WorkspaceSessionView()
        {
            InitializeComponent();
        }

        [ImportingConstructor]
        public WorkspaceSessionView(WorkspaceSessionViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;

            IsVisibleChanged += WorkspaceSessionView_IsVisibleChanged;
        }

        private void WorkspaceSessionView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible calls the view model; hiding the control does nothing.
            if (e.NewValue is bool isVisible && isVisible && DataContext is WorkspaceSessionViewModel vm)
            {
                vm.OnViewBecameVisible();
            }
        }

        private T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T ancestor)
                    return ancestor;
                // VisualTreeHelper.GetParent only accepts visual objects, so any other node climbs
                // the logical tree instead.
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        // event unfocus content whenever user click on other than content (anywhere).
        private void SessionItemTreeView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeView treeView = sender as TreeView;

            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            TreeViewItem clickedTreeViewItem = FindAncestor<TreeViewItem>(originalSource);

            if (clickedTreeViewItem != null && DataContext is WorkspaceSessionViewModel vm)
            {
                // grab content item when user click on content
                SessionTreeItem sessionItem = clickedTreeViewItem.DataContext as SessionTreeItem;

                if (sessionItem != null)
                {
                    var clickedLabel = FindAncestor<Label>(originalSource);

                    if (vm.SelectedSessionItem != sessionItem)
                    {
                        vm.SelectedSessionItem = sessionItem;
                    }

                    if (!clickedTreeViewItem.IsSelected)
                    {
                        clickedTreeViewItem.IsSelected = true;
                    }

                    // A single click on a Label stops here after selecting, while a double click
                    // (ClickCount 2) still passes on.
                    if (clickedLabel != null && e.ClickCount == 1)
                    {
                        e.Handled = true;
                    }
                }
            }
            else if (DataContext is WorkspaceSessionViewModel viewContainer && e.OriginalSource is ScrollViewer)
            {
                // Only a click whose source is the ScrollViewer itself, not an item, resets the
                // selection.
                viewContainer.SelectedSessionItem = null;
                ClearTreeViewSelection(treeView);
            }
        }

        private void ClearTreeViewSelection(TreeView treeView)
        {
            // The tree's own generator is used to look up containers at every level, and recursion
            // enters only the containers it returns that have children.
            if (treeView.ItemContainerGenerator.ContainerFromItem(treeView.SelectedItem) is TreeViewItem selectedItem)
            {
                selectedItem.IsSelected = false;
            }

            ClearAllSelections(treeView.Items, treeView);
        }

        private void ClearAllSelections(ItemCollection items, TreeView treeView)
        {
            foreach (var item in items)
            {
                if (treeView.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem tvi)
                {
                    tvi.IsSelected = false;

                    if (tvi.HasItems)
                    {
                        ClearAllSelections(tvi.Items, treeView);
                    }
                }
            }
        }
    }
}
