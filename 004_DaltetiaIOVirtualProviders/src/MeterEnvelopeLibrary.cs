using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Daltetia.Host.Infrastructure;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// The recorded meter envelopes that virtual meters can play back, read in the background from
    /// the folder MeterEnvelopes beside the program, with the optional
    /// <see cref="MeterEnvelopeConfig.DefaultFileName"/> in the same folder.
    ///
    /// <para>Each *.txt file is one track named after the file. A line holds one sample between
    /// 0 (silence) and 1 (full scale), in invariant culture; a line sampleIntervalMs=N sets the
    /// track's sample interval (default 10 ms). Blank lines and # comments are skipped, samples are
    /// clamped to 0..1, and a file without samples is no track.</para>
    ///
    /// <para>With no folder or no tracks the library is empty and the meters move randomly. The
    /// track names are registered with <see cref="MeterEnvelopePlaybackSettings"/> once loaded.</para>
    /// </summary>
    [Export(typeof(MeterEnvelopeLibrary))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MeterEnvelopeLibrary
    {
        public const string DefaultFolderName = "MeterEnvelopes";
        public const int DefaultSampleIntervalMs = 10;

        private readonly Task _load;
        private volatile IReadOnlyList<Track> _tracks = Array.Empty<Track>();
        private volatile MeterEnvelopeConfig _config = MeterEnvelopeConfig.Defaults;

        [ImportingConstructor]
        public MeterEnvelopeLibrary(MeterEnvelopePlaybackSettings settings)
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFolderName), settings)
        {
        }

        public MeterEnvelopeLibrary(string folder, MeterEnvelopePlaybackSettings settings)
        {
            _load = Task.Run(() => Load(folder, settings));
        }

        /// <summary>
        /// The defaults until the load has finished.
        /// </summary>
        public MeterEnvelopeConfig Config => _config;

        public bool HasTracks => _tracks.Count > 0;

        /// <summary>
        /// Blocks until the background load has finished.
        /// </summary>
        public void WaitForLoad() => _load.Wait();

        public bool TryGetTrack(string name, out Track track)
        {
            track = _tracks.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            return track != null;
        }

        /// <summary>
        /// Throws when there are no tracks; callers check <see cref="HasTracks"/>.
        /// </summary>
        public Track PickRandom(Random randy)
        {
            var tracks = _tracks;
            if (tracks.Count == 0) throw new InvalidOperationException("No meter envelope tracks are loaded.");
            return tracks[randy.Next(0, tracks.Count)];
        }

        private void Load(string folder, MeterEnvelopePlaybackSettings settings)
        {
            try
            {
                _config = MeterEnvelopeConfig.LoadOrDefault(Path.Combine(folder, MeterEnvelopeConfig.DefaultFileName));
                if (Directory.Exists(folder))
                {
                    _tracks = Directory.GetFiles(folder, "*.txt")
                                       .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                                       .Select(f => Track.Parse(Path.GetFileNameWithoutExtension(f), File.ReadAllText(f)))
                                       .Where(t => t != null)
                                       .ToList();
                }

                settings?.RegisterAvailableTracks(_tracks.Select(t => t.Name).ToList());
            }
            catch (Exception exception)
            {
                // An unreadable folder leaves the library empty: meters then move randomly. The
                // load itself never fails, so WaitForLoad does not throw.
                Trace.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// One recorded envelope: samples between 0 and 1, one every <see cref="SampleIntervalMs"/>.
        /// </summary>
        internal sealed class Track
        {
            public Track(string name, double[] samples, int sampleIntervalMs)
            {
                Name = name;
                Samples = samples;
                SampleIntervalMs = sampleIntervalMs;
            }

            public string Name { get; }
            public double[] Samples { get; }
            public int SampleIntervalMs { get; }

            /// <summary>
            /// Returns null when the text holds no sample.
            /// </summary>
            public static Track Parse(string name, string text)
            {
                var samples = new List<double>();
                var interval = DefaultSampleIntervalMs;
                foreach (var rawLine in (text ?? string.Empty).Split('\n'))
                {
                    var line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    var eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        if (line.Substring(0, eq).Trim() == "sampleIntervalMs"
                            && int.TryParse(line.Substring(eq + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var ms)
                            && ms > 0)
                            interval = ms;
                        continue;
                    }
                    if (double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out var sample) && !double.IsNaN(sample))
                        samples.Add(System.Math.Max(0.0, System.Math.Min(1.0, sample)));
                }
                return samples.Count == 0 ? null : new Track(name, samples.ToArray(), interval);
            }
        }
    }
}
