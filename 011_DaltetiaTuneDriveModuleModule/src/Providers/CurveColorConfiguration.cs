/*
 * Holds one curve's color as separate channel bytes plus an opacity, marked to serialize as XML
 * attributes, and turns them into a WPF brush for drawing.
 */
using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Serializable]
    public sealed class CurveColorConfiguration
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public byte Alpha { get; set; }

        [XmlAttribute]
        public byte Red { get; set; }

        [XmlAttribute]
        public byte Green { get; set; }

        [XmlAttribute]
        public byte Blue { get; set; }

        [XmlAttribute]
        public double Opacity { get; set; }

        /// <summary>
        /// Builds a new brush on each call; its Opacity multiplies with the color's Alpha, so both
        /// set the final transparency.
        /// </summary>
        public SolidColorBrush ToBrush()
        {
            return new SolidColorBrush
                       {
                           Color = new Color {A = Alpha, G = Green, B = Blue, R = Red},
                           Opacity = Opacity
                       };
        }
    }
}
