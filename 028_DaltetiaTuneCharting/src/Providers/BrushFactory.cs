/*
 * Creates WPF brushes from a curve colour configuration: one plain solid brush and three two-stop
 * linear gradients that differ only in direction. Every brush is constructed inside
 * Application.Current.Dispatcher.Invoke, so callers on any thread get objects created on the UI
 * thread. The gradients are frozen before they are returned, but the solid brush is not. Both
 * gradient stops take their alpha from an OpacityConfig: NearGrabHandle for the start stop and
 * NearZeroLine for the end stop.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Daltetia.Tune.Charting.Config;


namespace Daltetia.Tune.Charting.Providers
{
    /// <summary>
    /// With the NonShared policy, every import gets a new BrushFactory.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class BrushFactory
    {
        /// <summary>
        /// Converts to brush.
        /// </summary>
        /// <param name="config">The brush.</param>
        /// <param name="opacity">The opacity.</param>
        /// <returns></returns>
        public SolidColorBrush ToBrush(Config.CurveColorConfig config, double opacity) => Application.Current.Dispatcher.Invoke(() => new SolidColorBrush
                                                                                                                                     {
                                                                                                                                         Color   = Color.FromRgb(config.Red,
                                                                                                                                                                 config.Green,
                                                                                                                                                                 config.Blue),
                                                                                                                                         Opacity = opacity
        });

        /// <summary>
        /// Builds one stop whose colour is the config's RGB with the given alpha. It is called from
        /// inside the gradient methods' Invoke delegates, and a Dispatcher.Invoke made on the
        /// dispatcher's own thread runs the delegate directly, so the nesting does not wait on
        /// itself. The int offset converts to the stop's double Offset, so only whole-number
        /// positions such as 0 and 1 can be expressed.
        /// </summary>
        private GradientStop CreateGradientStop(Config.CurveColorConfig config, byte alpha, int offset) => Application.Current.Dispatcher.Invoke(
                                                                                                                                          () =>
                                                                                                                                          {
                                                                                                                                              // Unlike ToBrush, which sets a separate Opacity,
                                                                                                                                              // here the transparency is part of the colour itself
                                                                                                                                              // through its alpha.
                                                                                                                                              var color = Color.FromArgb(alpha,
                                                                                                                                                                         config.Red,
                                                                                                                                                                         config.Green,
                                                                                                                                                                         config.Blue);
                                                                                                                                              // The stop is returned unfrozen; it is frozen
                                                                                                                                              // together with its gradient once it has been added.
                                                                                                                                              return new GradientStop
                                                                                                                                                     {
                                                                                                                                                         Color   = color,
                                                                                                                                                         Offset  = offset
                                                                                                                                                     };
                                                                                                                                          });

        /// <summary>
        /// Converts to vertical linear gradient brush.
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="startOffset"></param>
        /// <param name="endOffset"></param>
        /// <param name="defaultHighlightOpacity">The default highlight opacity.</param>
        /// <returns></returns>
        public LinearGradientBrush ToVerticalLinearGradientBrush(Config.CurveColorConfig  brush, 
                                                                 int                              startOffset, 
                                                                 int                              endOffset,
                                                                 OpacityConfig                    defaultHighlightOpacity) => 
            Application.Current.Dispatcher.Invoke(() =>
                                                   {
                                                       // In relative coordinates StartPoint (0,1) is the
                                                       // bottom edge and EndPoint (0,0) is the top, so
                                                       // offset 0 sits at the bottom and offset 1 at the
                                                       // top.
                                                       var gradient = new LinearGradientBrush
                                                                      {
                                                                          StartPoint = new Point(0, 1),
                                                                          EndPoint   = new Point(0, 0)
                                                                      };

                                                       // Alpha is 255 times the opacity, truncated by the
                                                       // byte cast. An opacity of 0.5 gives 127.5, which
                                                       // becomes 127, and 1.0 gives 255.
                                                       gradient.GradientStops.Add(CreateGradientStop(brush, (byte) (255 * defaultHighlightOpacity.NearGrabHandle), startOffset));
                                                       // With a startOffset of 0 and an endOffset of 1, the
                                                       // fill fades from the grab-handle alpha at the
                                                       // bottom to the zero-line alpha at the top.
                                                       gradient.GradientStops.Add(CreateGradientStop(brush, (byte) (255 * defaultHighlightOpacity.NearZeroLine),  endOffset));
                                                       // Freezing makes the brush read-only and lets
                                                       // threads other than the UI thread use it once
                                                       // Invoke returns it.
                                                       gradient.Freeze();
                                                       return gradient;
                                                   });

        /// <summary>
        /// Converts to linear gradient brush.
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="startOffset"></param>
        /// <param name="endOffset"></param>
        /// <param name="defaultHighlightOpacity">The default highlight opacity.</param>
        /// <returns></returns>
        public LinearGradientBrush ToHorizontalLeftLinearGradientBrush(Config.CurveColorConfig  brush, 
                                                                       int                              startOffset,
                                                                       int                              endOffset,
                                                                       OpacityConfig                    defaultHighlightOpacity) => 
            Application.Current.Dispatcher.Invoke(() =>
                                                   {
                                                       // The gradient axis runs diagonally from the
                                                       // bottom-right corner (1,1) to the top-left corner
                                                       // (0,0).
                                                       var gradient = new LinearGradientBrush
                                                                      {
                                                                          StartPoint = new Point(1, 1),
                                                                          EndPoint   = new Point(0, 0),
                                                                      };
                                                       
                                                       // The brush transform is applied after the gradient
                                                       // is mapped, turning it 45 degrees about the origin.
                                                       gradient.Transform = new RotateTransform(45);

                                                       // Same stop scheme as the vertical brush, but offset
                                                       // 0 is at (1,1) and offset 1 is at (0,0).
                                                       gradient.GradientStops.Add(CreateGradientStop(brush, (byte) (255 * defaultHighlightOpacity.NearGrabHandle), startOffset));
                                                       gradient.GradientStops.Add(CreateGradientStop(brush, (byte) (255 * defaultHighlightOpacity.NearZeroLine),  endOffset));
                                                       // Freezing comes after the transform is set, because
                                                       // neither the brush nor its transform can be changed
                                                       // afterwards.
                                                       gradient.Freeze();
                                                       return gradient;
                                                   });

        /// <summary>
        /// Converts to linear gradient brush.
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="startOffset"></param>
        /// <param name="endOffset"></param>
        /// <param name="defaultHighlightOpacity">The default highlight opacity.</param>
        /// <returns></returns>
        public LinearGradientBrush ToHorizontalRightLinearGradientBrush(Config.CurveColorConfig  brush, 
                                                                        int                              startOffset,
                                                                        int                              endOffset,
                                                                        OpacityConfig                    defaultHighlightOpacity) => 
            Application.Current.Dispatcher.Invoke(() =>
                                                  {
                                                      // Runs from the top-left (0,0) to the bottom-right
                                                      // (1,1), the reverse of the left-hand brush and
                                                      // without a rotation.
                                                      var gradient = new LinearGradientBrush
                                                                     {
                                                                          StartPoint = new Point(0,0),
                                                                          EndPoint   = new Point(1,1),
                                                                     };

                                                      // Offset 0 is now at the top-left corner, so the
                                                      // grab-handle alpha starts there.
                                                      gradient.GradientStops.Add(CreateGradientStop(brush, (byte) (255 * defaultHighlightOpacity.NearGrabHandle), startOffset));
                                                      gradient.GradientStops.Add(CreateGradientStop(brush, (byte) (255 * defaultHighlightOpacity.NearZeroLine),  endOffset));
                                                      gradient.Freeze();
                                                      return gradient;
                                                  });
    }
}
