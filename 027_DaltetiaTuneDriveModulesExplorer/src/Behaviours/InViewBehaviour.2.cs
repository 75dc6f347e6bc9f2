/*
 * Tracks whether the attached element lies inside the viewport of its nearest ZoomAndPanControl
 * ancestor. On Initialized the ancestor is found by walking up visual and content parents, and its
 * horizontal and vertical content offset events are wired to the same handler as the element's
 * LayoutUpdated. That handler tests visibility by mapping the element's bounds into the pan
 * control's coordinates and then switches on the runtime type of the bound Channel. OnDetaching
 * removes all four subscriptions.
 */
using Daltetia.Controls;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Daltetia.TuneDriveModules.Explorer.Module.Behaviours
{
    public sealed class InViewBehaviour : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Object whose runtime type the layout handler switches on; any type is accepted.
        /// </summary>
        public static readonly DependencyProperty ChannelProperty =
            DependencyProperty.Register("Channel",
                typeof(object),
                typeof(InViewBehaviour),
                new PropertyMetadata());

        public object Channel
        {
            get
            {
                return GetValue(ChannelProperty);
            }
            set
            {
                SetValue(ChannelProperty, value);
            }
        }

        /// <summary>
        /// Nearest ZoomAndPanControl ancestor, assigned in the Initialized handler; IsUserVisible
        /// and OnDetaching both use it.
        /// </summary>
        ZoomAndPanControl _panControl;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Initialized += AssociatedObject_Initialized;
            AssociatedObject.LayoutUpdated += AssociatedObject_LayoutUpdated;
        }

        private void AssociatedObject_LayoutUpdated(object sender, System.EventArgs e)
        {
            if (IsUserVisible())
            {
                switch (Channel)
                {
                    case InputDspViewModel inputDsp:
                        break;
                    case OutputDspViewModelBase outputDsp:
                        break;
                    default:
                        break;
                }
            }
        }

        private void AssociatedObject_Initialized(object sender, System.EventArgs e)
        {
            // Lookup starts at the parent, so the attached element itself is never returned even
            // if it is a ZoomAndPanControl.
            _panControl = FindAncestor<ZoomAndPanControl>(AssociatedObject);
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

        /// <summary>
        /// Maps the element's own bounds into pan control space and counts it as visible when
        /// either its top-left or bottom-right corner falls inside the pan control's area. Example:
        /// a 400x300 control and a mapped rect from (380,290) to (420,330) gives visible, because
        /// (380,290) is inside. A rect larger than the viewport on every side has both corners
        /// outside and returns false.
        /// </summary>
        private bool IsUserVisible()
        {
            if (!AssociatedObject.IsVisible) return false;
            var bounds = new Rect(0.0, 0.0, AssociatedObject.ActualWidth, AssociatedObject.ActualHeight);
            var rect = AssociatedObject.TransformToAncestor(_panControl).TransformBounds(bounds);
            var topLeft = new Rect(0.0, 0.0, _panControl.ActualWidth, _panControl.ActualHeight);
            return topLeft.Contains(rect.TopLeft) || topLeft.Contains(rect.BottomRight);
        }

        /// <summary>
        /// Climbs one parent at a time through GetParent and returns the first match of type T, or
        /// null once the top of the tree is reached or obj is null.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj == null) return null;
            var currObj = obj;
            do
            {
                currObj = GetParent(currObj);
                if (currObj is T)
                    return currObj as T;
            }
            while (currObj != null);

            return null;
        }

        /// <summary>
        /// Content elements are not part of the visual tree, so they use their content parent first
        /// and then the logical Parent of a FrameworkContentElement. Every other object uses
        /// VisualTreeHelper.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;
            if (obj is ContentElement)
            {
                DependencyObject parent = ContentOperations.GetParent(obj as ContentElement);
                if (parent != null)
                    return parent;
                if (obj is FrameworkContentElement)
                    return (obj as FrameworkContentElement).Parent;
                return null;
            }
            return VisualTreeHelper.GetParent(obj);
        }
    }
}
