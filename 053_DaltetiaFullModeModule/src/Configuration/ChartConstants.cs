/*
 * Static chart settings: identifiers for expansion rows, one color per charted series, and paired
 * axis bounds. For a chart, a DisplayRanges pair and the matching GarsanixRanges pair go together
 * into IChartService as displayMin/displayMax and garsanixMin/garsanixMax.
 */
using System.Windows.Media;

#nullable disable

namespace Daltetia.FullMode.Module.Configuration
{
    /// <summary>
    /// Constants related to chart displays
    /// </summary>
    public static class ChartConstants
    {
        /// <summary>
        /// Row identifiers start at 100 and step by three.
        /// </summary>
        public static class ChartExpansion
        {
            public const int Row0 = 100;
            public const int Row1 = 103;
            public const int Row2 = 106;
        }

        public static class ChartColors
        {
            /// <summary>
            /// HeatsinkTemp and GainReduction use the same RGB value, so those two series share a
            /// color if shown together.
            /// </summary>
            public static readonly Color SupplyVoltage = Color.FromRgb(0x1E, 0x90, 0xFF); // DodgerBlue
            public static readonly Color ThermalCapacity = Color.FromRgb(0xDA, 0xA5, 0x20); // Goldenrod
            public static readonly Color HeatsinkTemp = Color.FromRgb(0xFF, 0x8C, 0x00); // DarkOrange
            public static readonly Color DspTemp = Color.FromRgb(0xFF, 0x63, 0x47); // Tomato
            public static readonly Color SupplyCurrent = Color.FromRgb(0x32, 0xCD, 0x32); // LimeGreen
            public static readonly Color TransformerTemp = Color.FromRgb(0xFF, 0xA5, 0x00); // Orange
            public static readonly Color OutputPower = Color.FromRgb(0x41, 0x69, 0xE1); // RoyalBlue
            public static readonly Color Current = Color.FromRgb(0x00, 0xB0, 0x50); // Green
            public static readonly Color ProtectGain = Color.FromRgb(0xDC, 0x14, 0x3C); // Crimson
            public static readonly Color GainReduction = Color.FromRgb(0xFF, 0x8C, 0x00); // DarkOrange
            public static readonly Color ProtectReason = Color.FromRgb(0x8A, 0x2B, 0xE2); // BlueViolet
            public static readonly Color Impedance = Color.FromRgb(0x00, 0xBF, 0xFF); // DeepSkyBlue
        }

        public static class DisplayRanges
        {
            /// <summary>
            /// Display ranges are in the units shown on the axis; GarsanixRanges hold the matching raw
            /// bounds passed alongside them to the chart service.
            /// </summary>
            public const int SupplyVoltageMin = 50;
            public const int SupplyVoltageMax = 400;
            public const int TemperatureMin = 0;
            public const int TemperatureMax = 100;
            /// <summary>
            /// Transformer temperature gets a wider axis than other temperatures: 0–150 against
            /// 0–100, matching the larger raw maximum of 30000 against 20000.
            /// </summary>
            public const int TransformerTempMax = 150;
            public const int CurrentMax = 50;
            public const int PowerMin = 200;
            public const int PowerMax = 20000;
            public const int ImpedanceMin = 0;
            public const int ImpedanceMax = 16;
            public const int GainMax = 50;
            public const int ProtectReasonMax = 10;
        }

        /// <summary>
        /// Raw bounds are not proportional to display bounds. Power maps raw 8000–17908 onto
        /// 200–20000, and impedance maps raw -1204–5204 onto 0–16, so a raw minimum can be negative
        /// even where the displayed minimum is zero.
        /// </summary>
        public static class GarsanixRanges
        {
            public const int TemperatureMax = 20000;
            public const int TransformerTempMax = 30000;
            public const int CurrentMax = 10000;
            public const int PowerMin = 8000;
            public const int PowerMax = 17908;
            public const int ImpedanceMin = -1204;
            public const int ImpedanceMax = 5204;
        }
    }
}
