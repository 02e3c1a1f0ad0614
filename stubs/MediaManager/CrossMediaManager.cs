// Stand-in for Plugin.MediaManager (not served here): a speaker that plays a WAV for as long as its header says, by the clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Player;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    public static class MediaManagerStandIn
    {
        /// <summary>Names of the files the app played, in order.</summary>
        public static readonly List<string> Played = new List<string>();

        public static void Reset()
        {
            CrossMediaManager.Current.Stop();
            lock (Played)
            {
                Played.Clear();
            }
        }
    }

    public class MediaManagerImplementation
    {
        private readonly object _gate = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private double _duration;
        private double _offset;
        private bool _paused;

        public MediaPlayerState State
        {
            get
            {
                lock (_gate)
                {
                    if (_paused)
                        return MediaPlayerState.Paused;
                    return _clock.IsRunning && _offset + _clock.Elapsed.TotalSeconds < _duration ? MediaPlayerState.Playing : MediaPlayerState.Stopped;
                }
            }
        }

        public bool IsPlaying()
        {
            return State == MediaPlayerState.Playing;
        }

        public Task<IMediaItem> Play(FileInfo file)
        {
            var duration = WavSeconds(File.ReadAllBytes(file.FullName));
            lock (_gate)
            {
                _duration = duration;
                _offset = 0;
                _paused = false;
                _clock.Restart();
            }
            lock (MediaManagerStandIn.Played)
            {
                MediaManagerStandIn.Played.Add(file.Name);
            }
            return Task.FromResult<IMediaItem>(new Item(file.Name));
        }

        public Task Pause()
        {
            lock (_gate)
            {
                if (State == MediaPlayerState.Playing)
                {
                    _offset += _clock.Elapsed.TotalSeconds;
                    _clock.Reset();
                    _paused = true;
                }
            }
            return Task.CompletedTask;
        }

        public Task PlayPause()
        {
            lock (_gate)
            {
                if (!_paused)
                    return Pause();
                _paused = false;
                _clock.Restart();
            }
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            lock (_gate)
            {
                _paused = false;
                _offset = 0;
                _duration = 0;
                _clock.Reset();
            }
            return Task.CompletedTask;
        }

        // Seconds of sound in a RIFF/WAVE file: data bytes / byte rate.
        private static double WavSeconds(byte[] wav)
        {
            var byteRate = 0;
            for (var at = 12; wav.Length >= 12 && Encoding.ASCII.GetString(wav, 0, 4) == "RIFF" && at + 8 <= wav.Length;)
            {
                var id = Encoding.ASCII.GetString(wav, at, 4);
                var size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt " && at + 20 <= wav.Length)
                    byteRate = BitConverter.ToInt32(wav, at + 16);
                else if (id == "data" && byteRate > 0)
                    return Math.Min(size, wav.Length - at - 8) / (double)byteRate;
                if (size < 0)
                    break;
                at += 8 + size + (size & 1);
            }
            throw new InvalidDataException("Not a playable WAV file.");
        }

        private class Item : IMediaItem
        {
            public Item(string fileName)
            {
                FileName = fileName;
            }

            public string FileName { get; }
        }
    }
}
