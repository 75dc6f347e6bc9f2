/*
 * Reads embedded XML colour configs and turns them into the input and output brush palettes. Each
 * fetch opens a manifest resource stream and deserializes it on the calling thread. It then builds
 * the brushes inside Dispatcher.Invoke, so they are created on the application's UI thread.
 * ToBrush and ToBrushHighOpacity make the same colour and differ only in which configured opacity
 * they apply.
 */
using System.IO;
using System.Linq;
using Daltetia.Tune.Charting.Config;
using Daltetia.Xml;

namespace Daltetia.Tune.Charting.Providers
{
    public sealed class CurvePalletesProvider
    {
        /// <summary>
        /// Keyed collections are ordered by Index before ToDictionary, which throws
        /// ArgumentException if two entries share an Index.
        /// </summary>
        public InputCurveBrushPallete FetchInputPalette()
        {
            // The stream is disposed only after the palette is built, because Invoke returns once
            // the UI thread has run the lambda.
            using (var stream = Fetch("input.curve.colors.xml"))
            {
                var config = XmlFile.Deserialize<InputCurveColors>(stream);
                // WPF brushes are dispatcher objects bound to the thread that creates them, so
                // creating them here lets UI code use them without cross-thread errors; Invoke
                // blocks the caller until the palette is built.
                return System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The config's HighShelf entry feeds FirHighShelf, and GroupSigmaLine is the
                    // one colour here with no high-opacity variant.
                    return new InputCurveBrushPallete
                    {
                        Bells = config.Bells.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrush),
                        FirHighShelf = ToBrush(config.HighShelf),
                        HighPass = ToBrush(config.HighPass),
                        LowShelfs = config.LowShelfs.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrush),
                        SigmaLine = ToBrush(config.SigmaLine),
                        GroupSigmaLine = ToBrush(config.GroupSigmaLine),
                        HighOpacityBells = config.Bells.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrushHighOpacity),
                        HighOpacityFirHighShelf = ToBrushHighOpacity(config.HighShelf),
                        HighOpacityHighPass = ToBrushHighOpacity(config.HighPass),
                        HighOpacityLowShelfs = config.LowShelfs.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrushHighOpacity),
                        HighOpacitySigmaLine = ToBrushHighOpacity(config.SigmaLine)
                    };
                });
            }
        }

        /// <summary>
        /// Same flow as FetchInputPalette, but for the output file; here every configured colour
        /// yields both a normal and a high-opacity brush.
        /// </summary>
        public OutputCurveBrushPallete FetchOutputPallete()
        {
            using (var stream = Fetch("output.curve.colors.xml"))
            {
                var config = XmlFile.Deserialize<OutputCurveColors>(stream);
                return System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return new OutputCurveBrushPallete
                    {
                        Bells = config.Bells.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrush),
                        HighShelf = ToBrush(config.HighShelf),
                        LowShelf = ToBrush(config.LowShelf),
                        Fir = ToBrush(config.Fir),
                        SigmaLine = ToBrush(config.SigmaLine),
                        InputSigmaLine = ToBrush(config.InputSigmaLine),
                        HighOpacityBells = config.Bells.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrushHighOpacity),
                        HighOpacityHighShelf = ToBrushHighOpacity(config.HighShelf),
                        HighOpacityLowShelf = ToBrushHighOpacity(config.LowShelf),
                        HighOpacityFir = ToBrushHighOpacity(config.Fir),
                        HighOpacitySigmaLine = ToBrushHighOpacity(config.SigmaLine),
                        HighOpacityInputSigmaLine = ToBrushHighOpacity(config.InputSigmaLine),
                        XOvers = config.XOvers.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrush),
                        HighOpacityXOvers = config.XOvers.OrderBy(i => i.Index).ToDictionary(k => k.Index, ToBrushHighOpacity)
                    };
                });
            }
        }

        /// <summary>
        /// Copies the four ARGB channels into a Color and sets config.Opacity as the brush Opacity,
        /// which WPF multiplies with the colour's alpha; for example, Alpha 255 with Opacity 0.5
        /// renders half transparent.
        /// </summary>
        private System.Windows.Media.SolidColorBrush ToBrush(CurveColorConfig config)
        {
            return new System.Windows.Media.SolidColorBrush
                {
                    Color = new System.Windows.Media.Color
                    {
                        A = config.Alpha,
                        G = config.Green,
                        B = config.Blue,
                        R = config.Red
                    },
                    Opacity = config.Opacity
                };
        }

        /// <summary>
        /// Same as ToBrush except that Opacity comes from config.HighOpacity.
        /// </summary>
        private System.Windows.Media.SolidColorBrush ToBrushHighOpacity(CurveColorConfig config)
        {
            return new System.Windows.Media.SolidColorBrush
                {
                    Color = new System.Windows.Media.Color
                    {
                        A = config.Alpha,
                        G = config.Green,
                        B = config.Blue,
                        R = config.Red
                    },
                    Opacity = config.HighOpacity
                };
        }

        /// <summary>
        /// Builds the manifest name under the assembly's Resources namespace;
        /// GetManifestResourceStream returns null rather than throwing when no resource has that
        /// name.
        /// </summary>
        private Stream Fetch(string resourceName)
        {
            var name = "Daltetia.Tune.Charting.Resources." + resourceName;
            return GetType().Assembly.GetManifestResourceStream(name);
        }
    }
}
