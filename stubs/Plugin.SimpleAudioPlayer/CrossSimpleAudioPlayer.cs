// Stand-in for Xam.Plugin.SimpleAudioPlayer (not served here): a speaker that reads a WAV's length from its header and moves its position with the clock.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Plugin.SimpleAudioPlayer
{
    public static class CrossSimpleAudioPlayer
    {
        public static SimpleAudioPlayerImplementation Current { get; } = new SimpleAudioPlayerImplementation();
    }

    public static class AudioPlayerStandIn
    {
        /// <summary>Stops and empties the player and drops its PlaybackEnded handlers.</summary>
        public static void Reset()
        {
            CrossSimpleAudioPlayer.Current.Unload();
        }
    }

    public class SimpleAudioPlayerImplementation
    {
        private readonly object _gate = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private Timer _endTimer;
        private int _generation;
        private bool _loaded;
        private bool _playing;
        private double _duration;
        private double _offset;

        public event EventHandler PlaybackEnded;

        public double Duration => _duration;

        public double CurrentPosition
        {
            get
            {
                lock (_gate)
                {
                    return Position();
                }
            }
        }

        public bool IsPlaying => _playing;

        public bool CanSeek => _loaded;

        /// <summary>Takes a WAV stream (and closes it); false when it is no readable WAV.</summary>
        public bool Load(Stream audioStream)
        {
            Stop();
            byte[] bytes;
            using (audioStream)
            using (var copy = new MemoryStream())
            {
                audioStream.CopyTo(copy);
                bytes = copy.ToArray();
            }
            lock (_gate)
            {
                // Only a RIFF/WAVE stream is accepted here, and anything else makes Load return
                // false; the plugin also loads other formats such as MP3.
                _duration = WavSeconds(bytes);
                _loaded = _duration >= 0;
                if (!_loaded)
                    _duration = 0;
            }
            return _loaded;
        }

        public void Play()
        {
            lock (_gate)
            {
                if (!_loaded || _playing)
                    return;
                if (_offset >= _duration)
                    _offset = 0;
                _playing = true;
                // No sound is played; the position is only the offset plus the clock time since
                // Play or Seek.
                _clock.Restart();
                ScheduleEnd();
            }
        }

        public void Pause()
        {
            lock (_gate)
            {
                _offset = Position();
                _playing = false;
                ScheduleEnd();
            }
        }

        public void Stop()
        {
            lock (_gate)
            {
                _playing = false;
                _offset = 0;
                ScheduleEnd();
            }
        }

        public void Seek(double position)
        {
            lock (_gate)
            {
                _offset = Math.Max(0, Math.Min(_duration, position));
                _clock.Restart();
                ScheduleEnd();
            }
        }

        internal void Unload()
        {
            Stop();
            lock (_gate)
            {
                _loaded = false;
                _duration = 0;
                PlaybackEnded = null;
            }
        }

        private double Position()
        {
            return _playing ? Math.Min(_duration, _offset + _clock.Elapsed.TotalSeconds) : _offset;
        }

        // Called under the lock: drops any pending end and, while playing, sets one for the time left.
        private void ScheduleEnd()
        {
            _endTimer?.Dispose();
            _endTimer = null;
            var generation = ++_generation;
            if (!_playing)
                return;
            var left = TimeSpan.FromSeconds(_duration - _offset);
            _endTimer = new Timer(_ => Ended(generation), null, left, Timeout.InfiniteTimeSpan);
        }

        private void Ended(int generation)
        {
            lock (_gate)
            {
                if (generation != _generation || !_playing)
                    return;
                _playing = false;
                _offset = _duration;
            }
            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }

        // Seconds of sound in a RIFF/WAVE file: data bytes / byte rate; -1 when it is no WAV.
        private static double WavSeconds(byte[] wav)
        {
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                return -1;
            var byteRate = 0;
            for (var at = 12; at + 8 <= wav.Length;)
            {
                var id = Encoding.ASCII.GetString(wav, at, 4);
                var size = BitConverter.ToInt32(wav, at + 4);
                if (size < 0)
                    return -1;
                if (id == "fmt " && at + 20 <= wav.Length)
                    byteRate = BitConverter.ToInt32(wav, at + 16);
                else if (id == "data")
                    return byteRate > 0 ? Math.Min(size, wav.Length - at - 8) / (double)byteRate : -1;
                at += 8 + size + (size & 1);
            }
            return -1;
        }
    }
}
