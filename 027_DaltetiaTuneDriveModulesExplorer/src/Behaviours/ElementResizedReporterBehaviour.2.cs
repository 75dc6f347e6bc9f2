/*
 * Reports the attached element's size to its DataContext when that context implements IMovable:
 * once on Loaded using DesiredSize, then on each SizeChanged using the new size. If the context is
 * anything else, both events do nothing.
 */
using Daltetia.Host.Infrastructure;
using System.Windows;
using System.Windows.Interactivity;

namespace Daltetia.TuneDriveModules.Explorer.Module.Behaviours
{
    public sealed class ElementResizedReporterBehaviour : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
            AssociatedObject.Loaded += AssociatedObject_Loaded; ;
        }

        /// <summary>
        /// On load the size reported is DesiredSize, the size the element asked for during measure,
        /// not necessarily its arranged size.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(AssociatedObject.DataContext is IMovable mover))
                return;

            mover.Resized(AssociatedObject.DesiredSize);
        }

        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            // DataContext is checked again on every event, so replacing the context after load is
            // picked up by the next size change.
            if (!(AssociatedObject.DataContext is IMovable mover))
                return;

            mover.Resized(e.NewSize);

        }

        protected override void OnDetaching()
        {
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }
    }
}
