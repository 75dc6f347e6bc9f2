/*
 * Holds the zoom and pan state of a content view together with the content and viewport sizes.
 * Each setter goes through SetProperty, so bound views are notified only when a value actually
 * changes.
 */
using Prism.Mvvm;

namespace Daltetia.TuneDriveModules.Explorer.Module.Views {
    internal sealed class ContentViewSettings : BindableBase {
        private double _viewportHeight;
        private double _offsetX;
        private double _scale;
        private double _offsetY;
        private double _width;
        private double _height;
        private double _viewportWidth;

        public double Scale { get => _scale; set => this.SetProperty(ref this._scale, value); }
        public double OffsetX { get => _offsetX; set => SetProperty(ref this._offsetX, value); }
        public double OffsetY { get => _offsetY; set => SetProperty(ref this._offsetY, value); }
        public double Width { get => _width; set => SetProperty(ref this._width, value); }
        public double Height { get => _height; set => SetProperty(ref this._height, value); }

        public double ViewportWidth { get => _viewportWidth; set => SetProperty(ref _viewportWidth, value); }
        public double ViewportHeight { get => _viewportHeight; set => SetProperty(ref _viewportHeight, value); }

        public ContentViewSettings()
        {
            // Scale starts at 1 so content first appears unscaled. Setting the field directly
            // raises no change notification during construction, and the other values start at 0.
            this._scale = 1;
        }
    }
}
