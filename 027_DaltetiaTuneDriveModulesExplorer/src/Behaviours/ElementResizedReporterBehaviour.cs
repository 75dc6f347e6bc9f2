/*
 * Pushes the element's size to its DataContext when that context implements IMovable: once on
 * Loaded with DesiredSize, then on every SizeChanged with the new size. Each handler looks up the
 * DataContext again, so a context set later gets the later reports, and a context of any other
 * type is skipped.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace Daltetia.TuneDriveModules.Explorer.Module.Behaviours
{
    /// <summary>
    /// Reports the size of the associated element to its movable data context.
    /// </summary>
    public sealed class ElementResizedReporterBehaviour : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = AssociatedObject.DataContext as Daltetia.Host.Infrastructure.IMovable;
            if (viewModel == null)
                return;

            // DesiredSize comes from the measure pass and includes the element's margin, so this
            // first report can differ from the arranged sizes that SizeChanged sends.
            viewModel.Resized(AssociatedObject.DesiredSize);
        }

        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var viewModel = AssociatedObject.DataContext as Daltetia.Host.Infrastructure.IMovable;
            if (viewModel == null)
                return;

            viewModel.Resized(e.NewSize);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }
    }
}
