using System;
using System.Diagnostics;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Plays one envelope track in real time, looping. Every meter that shares a player reads the
    /// same point of the track at the same moment; a start offset of -40 ms plays 40 ms behind a
    /// player started at 0.
    /// </summary>
    internal sealed class MeterEnvelopePlayer
    {
        private readonly MeterEnvelopeLibrary.Track _track;
        private readonly long _startMs;
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <param name="track">The track to play.</param>
        /// <param name="startMs">The position in the track, in ms, played at once; negative values wrap from the end.</param>
        public MeterEnvelopePlayer(MeterEnvelopeLibrary.Track track, long startMs)
        {
            _track = track ?? throw new ArgumentNullException(nameof(track));
            _startMs = startMs;
        }

        /// <summary>
        /// Plays a random track of the library from a random sample.
        /// </summary>
        public MeterEnvelopePlayer(MeterEnvelopeLibrary library, Random randy)
            : this(library.PickRandom(randy), randy)
        {
        }

        private MeterEnvelopePlayer(MeterEnvelopeLibrary.Track track, Random randy)
            : this(track, (long)randy.Next(0, track.Samples.Length) * track.SampleIntervalMs)
        {
        }

        /// <summary>
        /// The sample (0..1) at the current playing position.
        /// </summary>
        public double Next()
        {
            var durationMs = (long)_track.Samples.Length * _track.SampleIntervalMs;
            var position = (_startMs + _clock.ElapsedMilliseconds) % durationMs;
            if (position < 0) position += durationMs;
            return _track.Samples[position / _track.SampleIntervalMs];
        }
    }
}
