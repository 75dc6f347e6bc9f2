/*
 * Code-behind that starts the shared view model on the control's first load and turns mouse input
 * into changes to the view model's ViewSettings and its tiles. The wheel scales the view, a
 * right-button drag shifts the offsets, and a left-button drag on a tile header moves that tile.
 * _mouseHandlingMode keeps the two drag gestures apart. Each gesture captures the mouse on press
 * and releases it on button up.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IMovable = Daltetia.Host.Infrastructure.IMovable;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

namespace Daltetia.TuneDriveModules.Explorer.Module.Views
{
    /// <summary>
    /// The drive-modules canvas of the tune view. The mouse wheel zooms, the right button pans and
    /// a tile's header drags the tile.
    /// </summary>
    [Export("Tune.Modules.Explorer")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ExplorerView : UserControl
    {
        private readonly ExplorerViewModel _vm;
        /// <summary>
        /// The gesture in progress. The move and button-up handlers ignore events that belong to
        /// the other gesture.
        /// </summary>
        private MouseHandlingMode _mouseHandlingMode;
        /// <summary>
        /// The last mouse point in PanControl coordinates, set again on each press.
        /// </summary>
        private Point _lastMousePosition;

        /// <summary>
        /// MEF supplies the view model; the tiles are built once, when the view is first shown.
        /// </summary>
        [ImportingConstructor]
        internal ExplorerView(ExplorerViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;

            // The handler removes itself, so StartCommand runs only on the first load, even if the
            // view is unloaded and loaded again.
            RoutedEventHandler start = null;
            start = (s, e) =>
            {
                Loaded -= start;
                vm.StartCommand.Execute(null);
            };
            Loaded += start;
        }

        private void PanControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var settings = _vm.ViewSettings;
            // Each wheel step multiplies or divides by 1.1, so one step up and one step down
            // return to the start: 1.0, then 1.1, then 1.0.
            settings.Scale = e.Delta > 0 ? settings.Scale * 1.1 : settings.Scale / 1.1;
            e.Handled = true;
        }

        private void PanControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseHandlingMode = MouseHandlingMode.Panning;
            _lastMousePosition = e.GetPosition(PanControl);
            PanControl.CaptureMouse();
            e.Handled = true;
        }

        private void PanControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseHandlingMode != MouseHandlingMode.Panning) return;

            // The offsets are in content units, so the mouse movement is divided by the scale.
            var position = e.GetPosition(PanControl);
            var delta = (position - _lastMousePosition) / _vm.ViewSettings.Scale;
            _lastMousePosition = position;
            // Example: at scale 2, a 20-pixel drag to the right lowers OffsetX by 10.
            _vm.ViewSettings.OffsetX -= delta.X;
            _vm.ViewSettings.OffsetY -= delta.Y;
        }

        private void PanControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseHandlingMode != MouseHandlingMode.Panning) return;
            _mouseHandlingMode = MouseHandlingMode.None;
            PanControl.ReleaseMouseCapture();
            e.Handled = true;
        }

        private void TileHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var header = (FrameworkElement)sender;
            // Only a header whose data context is IMovable starts a drag.
            if (!(header.DataContext is IMovable)) return;

            _mouseHandlingMode = MouseHandlingMode.DraggingItems;
            _lastMousePosition = e.GetPosition(PanControl);
            header.CaptureMouse();
            e.Handled = true;
        }

        private void TileHeader_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseHandlingMode != MouseHandlingMode.DraggingItems) return;
            var header = (FrameworkElement)sender;
            if (!(header.DataContext is IMovable tile)) return;

            // A tile snaps to the grid as it moves, so the drag is measured from the last point
            // that moved it.
            var position = e.GetPosition(PanControl);
            var delta = (position - _lastMousePosition) / _vm.ViewSettings.Scale;
            var before = tile.Extent.Location;
            tile.Move(delta, PanControl.ActualWidth, PanControl.ActualHeight);
            // When Move leaves the location unchanged, the old point is kept, so small movements
            // add up until the tile steps to the next cell.
            if (tile.Extent.Location != before) _lastMousePosition = position;
        }

        private void TileHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseHandlingMode != MouseHandlingMode.DraggingItems) return;
            var header = (FrameworkElement)sender;
            // Once capture is released, the tile gets the canvas size to finish its move.
            _mouseHandlingMode = MouseHandlingMode.None;
            header.ReleaseMouseCapture();
            (header.DataContext as IMovable)?.Released(PanControl.ActualWidth, PanControl.ActualHeight);
            e.Handled = true;
        }
    }
}
