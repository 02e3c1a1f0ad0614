// Stand-in for Plugin.AudioRecorder (not served here): a microphone that hears silence; stopping writes a 16-bit mono PCM WAV as long as the recording ran.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        private const int SampleRate = 44100;

        private readonly object _gate = new object();
        private Stopwatch _clock;
        private TaskCompletionSource<string> _recording;

        public string FilePath { get; set; }

        // Nothing but silence reaches this microphone, so no sound is ever heard that silence could follow.
        public bool StopRecordingOnSilence { get; set; }

        public TimeSpan AudioSilenceTimeout { get; set; }

        public bool StopRecordingAfterTimeout { get; set; }

        public TimeSpan TotalAudioTimeout { get; set; }

        public bool IsRecording { get; private set; }

        /// <summary>Raised when a recording ends with its file path.</summary>
        public event EventHandler<string> AudioInputReceived;

        /// <summary>The outer task completes once recording has started; the inner one when it ends, with the file path.</summary>
        public Task<Task<string>> StartRecording()
        {
            lock (_gate)
            {
                if (IsRecording)
                    throw new InvalidOperationException("Already recording.");
                if (string.IsNullOrEmpty(FilePath))
                    throw new InvalidOperationException("FilePath is not set.");
                _recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                _clock = Stopwatch.StartNew();
                IsRecording = true;
            }
            var recording = _recording;
            if (StopRecordingAfterTimeout)
                Task.Delay(TotalAudioTimeout).ContinueWith(_ =>
                {
                    if (_recording == recording)
                        StopRecording();
                });
            return Task.FromResult(recording.Task);
        }

        /// <summary>continueProcessing = false drops the recording: no file, no event, and the recording task ends with null.</summary>
        public Task StopRecording(bool continueProcessing = true)
        {
            TaskCompletionSource<string> recording;
            TimeSpan length;
            string path;
            lock (_gate)
            {
                if (!IsRecording)
                    return Task.CompletedTask;
                IsRecording = false;
                _clock.Stop();
                length = _clock.Elapsed;
                recording = _recording;
                _recording = null;
                path = FilePath;
            }
            if (!continueProcessing)
            {
                recording.SetResult(null);
                return Task.CompletedTask;
            }
            WriteSilentWav(path, length);
            recording.SetResult(path);
            AudioInputReceived?.Invoke(this, path);
            return Task.CompletedTask;
        }

        private static void WriteSilentWav(string path, TimeSpan length)
        {
            var dataBytes = (int)(length.TotalSeconds * SampleRate) * 2;
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataBytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataBytes);
                var zeros = new byte[65536];
                for (var left = dataBytes; left > 0; left -= zeros.Length)
                    writer.Write(zeros, 0, Math.Min(left, zeros.Length));
            }
        }
    }
}
