/*
 * Turns group values into short readable text. Describe builds a one-line status of gain, mute,
 * delay and EQ band count, joined by a middle dot. DescribeDifferences returns one line for each
 * kind of setting that differs between session and device. Both convert stored values to display
 * units through the defaults before formatting, and both use invariant culture so numbers read the
 * same on every locale.
 */
using System.Globalization;
using System.Linq;

using Daltetia.Groups.Core;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    internal static class GroupValuesSummary
    {
        public static string Describe(GroupValues values, OverlayDefaults defaults)
        {
            var parts = new System.Collections.Generic.List<string>
            {
                $"Gain {Gain(values, defaults)}",
                values.IsMuted ? "Muted" : "Unmuted",
                values.Delay == 0.0 ? "No delay" : $"Delay {Delay(values, defaults)}",
            };

            // EQ bands are gain-like parameters other than the main gain whose non-default value
            // is nonzero; two such entries at 3.0 and 0.0 give "EQ: 1 band".
            int active = values.NonDefault.Count(kv => kv.Key != OverlayParam.Gain
                                                       && OverlayParams.IsGainLike(kv.Key)
                                                       && kv.Value != 0.0);
            parts.Add(active == 0
                ? "Flat EQ"
                : active == 1 ? "EQ: 1 band" : string.Format(CultureInfo.InvariantCulture, "EQ: {0} bands", active));

            return string.Join(" · ", parts);
        }

        public static System.Collections.Generic.IReadOnlyList<string> DescribeDifferences(
            GroupValues session,
            GroupValues device,
            OverlayDefaults defaults)
        {
            var parts = new System.Collections.Generic.List<string>();

            // Only parameters that count as an active overlay are kept, so other differences
            // reported by Diff produce no line.
            var drifted = new System.Collections.Generic.HashSet<OverlayParam>(
                GroupValues.Diff(session, device)
                    .Where(p => OverlayParams.CountsAsActiveOverlay(p)));

            if (drifted.Contains(OverlayParam.Gain))
                parts.Add($"Gain: {Gain(device, defaults)} on the drive module, {Gain(session, defaults)} in this session");
            if (drifted.Contains(OverlayParam.Delay))
                parts.Add($"Delay: {DelayOrNone(device, defaults)} on the drive module, {DelayOrNone(session, defaults)} in this session");
            if (drifted.Contains(OverlayParam.Mute))
                parts.Add($"Mute: {(device.IsMuted ? "muted" : "unmuted")} on the drive module, {(session.IsMuted ? "muted" : "unmuted")} in this session");

            // Differing gain-like parameters other than the main gain are folded into one EQ count
            // rather than listed per band.
            int eq = drifted.Count(p => p != OverlayParam.Gain && OverlayParams.IsGainLike(p));
            if (eq > 0)
                parts.Add(eq == 1 ? "EQ: 1 band differs" : string.Format(CultureInfo.InvariantCulture, "EQ: {0} bands differ", eq));

            return parts;
        }

        /// <summary>
        /// The three-section format puts a sign on nonzero values, as in +3.0 dB or -1.5 dB, and
        /// shows 0.0 dB for zero.
        /// </summary>
        private static string Gain(GroupValues values, OverlayDefaults defaults)
            => string.Format(CultureInfo.InvariantCulture, "{0:+0.0;-0.0;0.0} dB", defaults.ToUnits(OverlayParam.Gain, values.Gain));

        private static string Delay(GroupValues values, OverlayDefaults defaults)
            => string.Format(CultureInfo.InvariantCulture, "{0:0.##} ms", defaults.ToUnits(OverlayParam.Delay, values.Delay));

        /// <summary>
        /// The zero test uses the raw stored delay, before conversion to milliseconds.
        /// </summary>
        private static string DelayOrNone(GroupValues values, OverlayDefaults defaults)
            => values.Delay == 0.0 ? "no delay" : Delay(values, defaults);
    }
}
