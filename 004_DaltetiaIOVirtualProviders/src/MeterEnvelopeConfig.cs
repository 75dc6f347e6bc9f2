/*
 * Holds the envelope playback tunables and builds them from key=value text. LoadOrDefault guards
 * the file read, Parse walks the lines and overwrites a property only when its value parses, and
 * Clamp runs last to pull out-of-range results back to defaults, so each instance Parse returns
 * meets the ranges the envelope sources expect.
 */
using System;
using System.Globalization;
using System.IO;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Optional tunables read from MeterEnvelopes.config beside the envelope data. The file is OPTIONAL
    /// - its absence (or any unreadable file) falls back to <see cref="Defaults"/>, and unknown or ill-formed
    /// lines are ignored. Format is one key=value per line, # comments.
    ///
    /// Keys:
    ///   visibleMinDb=-60       visible-dB range that envelope samples are mapped onto.
    ///   visibleMaxDb=0
    ///   gamma=1                playback-side gamma applied to each envelope sample (must be positive).
    ///   outputTickLagSamples=4 number of samples each output player runs behind its input player.
    ///   gainReductionGateThreshold=0.85 envelope level (0..1) above which gated gain-reduction meters activate.
    ///   driverProtectMode=UniformRandom  one-of: UniformRandom | MostlyIdle | GatedEnvelope | Off
    /// </summary>
    internal sealed class MeterEnvelopeConfig
    {
        public const string DefaultFileName = "MeterEnvelopes.config";

        /// <summary>
        /// The initialisers are the defaults, so both Defaults and a Parse of empty or whitespace
        /// text return these values unchanged.
        /// </summary>
        public double VisibleMinDb { get; private set; } = -60.0;
        public double VisibleMaxDb { get; private set; } = 0.0;
        public double Gamma { get; private set; } = 1.0;
        public int OutputTickLagSamples { get; private set; } = 4;
        public double GainReductionGateThreshold { get; private set; } = 0.85;
        public DriverProtectMode DriverProtectMode { get; private set; } = DriverProtectMode.UniformRandom;

        public static MeterEnvelopeConfig Defaults => new MeterEnvelopeConfig();

        public static MeterEnvelopeConfig LoadOrDefault(string path)
        {
            try
            {
                // A missing file and any exception from reading or parsing both yield defaults, so
                // this never throws to its caller.
                if (!File.Exists(path)) return Defaults;
                return Parse(File.ReadAllText(path));
            }
            catch
            {
                return Defaults;
            }
        }

        public static MeterEnvelopeConfig Parse(string text)
        {
            var config = new MeterEnvelopeConfig();
            if (string.IsNullOrWhiteSpace(text)) return config;

            // Splitting on '\n' and then trimming handles both LF and CRLF text, because Trim
            // removes the trailing '\r'.
            foreach (var rawLine in text.Split('\n'))
            {
                var line = rawLine.Trim();
                // Only whole-line comments are skipped; a trailing comment such as gamma=2 # x
                // stays in the value, fails to parse and leaves gamma unchanged.
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                var eq = line.IndexOf('=');
                // A line with no '=' or with '=' first has no key and is skipped; only the first
                // '=' splits, so any later ones stay in the value.
                if (eq <= 0) continue;
                var key = line.Substring(0, eq).Trim();
                var value = line.Substring(eq + 1).Trim();
                // Keys match case-sensitively and unknown keys are ignored. Each parse falls back
                // to the current value, so a bad value keeps the previous setting and a repeated
                // key keeps its last valid value.
                switch (key)
                {
                    case "visibleMinDb": config.VisibleMinDb = ParseDouble(value, config.VisibleMinDb); break;
                    case "visibleMaxDb": config.VisibleMaxDb = ParseDouble(value, config.VisibleMaxDb); break;
                    case "gamma": config.Gamma = ParseDouble(value, config.Gamma); break;
                    case "outputTickLagSamples": config.OutputTickLagSamples = ParseInt(value, config.OutputTickLagSamples); break;
                    case "gainReductionGateThreshold": config.GainReductionGateThreshold = ParseDouble(value, config.GainReductionGateThreshold); break;
                    case "driverProtectMode":
                        if (TryParseMode(value, out var mode)) config.DriverProtectMode = mode;
                        break;
                }
            }

            // Clamp runs after all lines, so it sees the final combination, such as a min and a
            // max set on separate lines.
            config.Clamp();
            return config;
        }

        private void Clamp()
        {
            // The negated comparisons also reject NaN, which invariant parsing accepts; the
            // threshold must end in [0, 1), the range GatedEnvelopeMeterValueSource accepts.
            if (!(GainReductionGateThreshold >= 0.0) || !(GainReductionGateThreshold < 1.0))
                GainReductionGateThreshold = 0.85;
            if (!(Gamma > 0)) Gamma = 1.0;
            if (OutputTickLagSamples < 0) OutputTickLagSamples = 0;
            // Both bounds reset together: visibleMinDb=0 with visibleMaxDb=-60 gives back -60..0,
            // not a swapped range.
            if (!(VisibleMaxDb > VisibleMinDb))
            {
                VisibleMinDb = -60.0;
                VisibleMaxDb = 0.0;
            }
        }

        private static bool TryParseMode(string s, out DriverProtectMode mode)
        {
            // Names match case-insensitively; an unrecognised name returns false and Parse keeps
            // the previous mode.
            if (string.Equals(s, "UniformRandom", StringComparison.OrdinalIgnoreCase)) { mode = DriverProtectMode.UniformRandom; return true; }
            if (string.Equals(s, "MostlyIdle", StringComparison.OrdinalIgnoreCase)) { mode = DriverProtectMode.MostlyIdle; return true; }
            if (string.Equals(s, "GatedEnvelope", StringComparison.OrdinalIgnoreCase)) { mode = DriverProtectMode.GatedEnvelope; return true; }
            if (string.Equals(s, "Off", StringComparison.OrdinalIgnoreCase)) { mode = DriverProtectMode.Off; return true; }
            mode = DriverProtectMode.UniformRandom;
            return false;
        }

        private static double ParseDouble(string s, double fallback)
        {
            // Invariant culture with NumberStyles.Float accepts 0.85 and 1e-3 but rejects 0,85,
            // which takes the fallback.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }

        private static int ParseInt(string s, int fallback)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }
    }
}
