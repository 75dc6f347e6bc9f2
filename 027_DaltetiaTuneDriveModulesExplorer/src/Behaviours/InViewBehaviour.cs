/*
 * Tracks whether the attached element lies inside the viewport of its nearest ZoomAndPanControl
 * ancestor. When the element is initialized, the behaviour walks up the tree to find that control
 * and listens to its X and Y content offset changes. Those events and the element's own
 * LayoutUpdated all run one handler, which tests visibility and then checks the type of the bound
 * Channel. FindAncestor and GetParent do the walk, stepping through content elements as well as
 * visuals.
 */
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Daltetia.TuneDriveModules.Explorer.Module.Behaviours
{
    public sealed class InViewBehaviour : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty ChannelProperty = DependencyProperty.Register(
            nameof(Channel),
            typeof(object),
            typeof(InViewBehaviour),
            new PropertyMetadata(default(object)));

        public object Channel
        {
            [DebuggerStepThrough]
            get => GetValue(ChannelProperty);
            [DebuggerStepThrough]
            set => SetValue(ChannelProperty, value);
        }

        /// <summary>
        /// Set in AssociatedObject_Initialized; both the visibility test and OnDetaching use it, so
        /// they rely on Initialized having already run.
        /// </summary>
        Daltetia.Controls.ZoomAndPanControl _panControl;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Initialized += AssociatedObject_Initialized;
            AssociatedObject.LayoutUpdated += AssociatedObject_LayoutUpdated;
        }

        [DebuggerStepThrough]
        private void AssociatedObject_LayoutUpdated(object sender, System.EventArgs e)
        {
            if (IsUserVisible() == true)
            {
                if (Channel is InputDspViewModel inputChannel)
                {
                }
                else if (Channel is OutputDspViewModelBase outputChannel)
                {
                }
            }
        }

        private void AssociatedObject_Initialized(object sender, System.EventArgs e)
        {
            _panControl = FindAncestor<Daltetia.Controls.ZoomAndPanControl>(this.AssociatedObject);
            // Panning moves the content under the viewport, so both offset events rerun the same
            // visibility check that a layout pass triggers.
            _panControl.ContentOffsetXChanged += AssociatedObject_LayoutUpdated;
            _panControl.ContentOffsetYChanged += AssociatedObject_LayoutUpdated;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Initialized -= AssociatedObject_Initialized;
            AssociatedObject.LayoutUpdated -= AssociatedObject_LayoutUpdated;
            _panControl.ContentOffsetXChanged -= AssociatedObject_LayoutUpdated;
            _panControl.ContentOffsetYChanged -= AssociatedObject_LayoutUpdated;
        }

        [DebuggerStepThrough]
        private bool IsUserVisible()
        {
            if (AssociatedObject.IsVisible == false) return false;

            var rect1 = new Rect(0, 0, AssociatedObject.ActualWidth, AssociatedObject.ActualHeight);
            // Maps the element's own bounds into the pan control's coordinates, so any zoom or
            // offset transform between the two is applied.
            var rect2 = AssociatedObject.TransformToAncestor(_panControl).TransformBounds(rect1);

            var panRect = new Rect(0, 0, _panControl.ActualWidth, _panControl.ActualHeight);

            // Only two corners are tested. With a 100x100 viewport, bounds mapped to
            // (90,90)-(150,150) count as visible because the top-left corner is inside. Bounds of
            // (-10,-10)-(200,200) count as not visible, even though they cover the whole viewport.
            return panRect.Contains(rect2.TopLeft) || panRect.Contains(rect2.BottomRight);
        }

        [DebuggerStepThrough]
        public static T FindAncestor<T>(DependencyObject obj)
        where T : DependencyObject
        {
            if (obj != null)
            {
                //NOTE: This is here because we want those elements who are ContentPresenter or ContentControl dependent elements will be taken into account.
                var item = obj;
                do
                {
                    // The walk begins at the parent, so obj itself is never returned even when it
                    // is a T. The loop ends and returns null once it passes the root.
                    item = GetParent(item);
                    if (item is T)
                        return item as T;
                }
                while (item != null);
            }
            return default(T);
        }

        public static DependencyObject GetParent(DependencyObject obj)
        {
            //NOTE: Returns only the immediate parent.
            if (obj == null)
                return null;

            // Content elements are not Visuals, so their parent comes first from ContentOperations
            // and then from the logical Parent of a FrameworkContentElement.
            if (obj is ContentElement)
            {
                var parent = ContentOperations.GetParent(obj as ContentElement);
                if (parent != null)
                    return parent;
                else if (obj is FrameworkContentElement)
                    return (obj as FrameworkContentElement).Parent;

                return null;
            }

            return VisualTreeHelper.GetParent(obj);
        }
    }
}
