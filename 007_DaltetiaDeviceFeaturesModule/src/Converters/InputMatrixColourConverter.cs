/*
 * Picks a brush for an audio input value in a WPF binding. Each input kind has its own brush, and
 * each brush is a dependency property that XAML can set or bind. Convert unboxes the value,
 * compares it with the AudioInputs values and returns the brush configured for that kind. Any
 * value that matches none of them gets a fixed Lime brush. Deriving from Freezable requires
 * CreateInstanceCore, which supplies a blank instance when WPF clones the converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Daltetia.Device.Features.Module.ResourceModels;

namespace Daltetia.Device.Features.Module.Converters
{
    internal sealed class InputMatrixColourConverter : Freezable, IValueConverter
    {
        /// <summary>
        /// These properties are registered without metadata, so a brush that is never set reads as
        /// null, and a matching input then gets no brush.
        /// </summary>
        public static readonly DependencyProperty NoneColourProperty = DependencyProperty.Register("NoneColour", typeof(Brush), typeof(InputMatrixColourConverter));
        public static readonly DependencyProperty AesColourProperty = DependencyProperty.Register("AesColour", typeof(Brush), typeof(InputMatrixColourConverter));
        public static readonly DependencyProperty AnalogueColourProperty = DependencyProperty.Register("AnalogueColour", typeof(Brush), typeof(InputMatrixColourConverter));
        public static readonly DependencyProperty DanteColourProperty = DependencyProperty.Register("DanteColour", typeof(Brush), typeof(InputMatrixColourConverter));
        
        public Brush NoneColour
        {
            get => (Brush) GetValue(NoneColourProperty);
            set => SetValue(NoneColourProperty, value);
        }

        public Brush AesColour
        {
            get => (Brush)GetValue(AesColourProperty);
            set => SetValue(AesColourProperty, value);
        }

        public Brush AnalogueColour
        {
            get => (Brush)GetValue(AnalogueColourProperty);
            set => SetValue(AnalogueColourProperty, value);
        }

        public Brush DanteColour
        {
            get => (Brush) GetValue(DanteColourProperty);
            set => SetValue(DanteColourProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing straight to int means a null value throws NullReferenceException, and a
            // value that is not a boxed int throws InvalidCastException.
            var ioValue = (int)value;
            switch (ioValue)
            {
                case (int)AudioInputs.None:
                    return NoneColour;
                case (int)AudioInputs.Analog:
                    return AnalogueColour;
                case (int)AudioInputs.AES:
                    return AesColour;
                // DanteColour is returned only for Dante1; other values drop to the default.
                case (int)AudioInputs.Dante1:
                    return DanteColour;
                // This fallback brush is fixed in code and cannot be changed from XAML, unlike the
                // four properties above.
                default:
                    return Brushes.Lime;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Freezable calls this to get the empty instance it fills with copied property values when
        /// the converter is cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new InputMatrixColourConverter();
        }

    }
}
