// Stand-in for Plugin.AudioRecorder: the phone's microphone and speaker. This device's
// microphone hears silence, so a recording is a WAV file of silence as long as the recording,
// which stops on silence like the real recorder.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        const int SampleRate = 8000;
        TaskCompletionSource<string> _recording;
        DateTime _started;
        string _filePath;

        public bool StopRecordingAfterTimeout { get; set; }
        public TimeSpan TotalAudioTimeout { get; set; }
        public TimeSpan AudioSilenceTimeout { get; set; }
        public bool IsRecording => _recording != null;

        public Task<Task<string>> StartRecording()
        {
            _recording = new TaskCompletionSource<string>();
            _started = DateTime.Now;
            var recording = _recording;
            // The microphone hears only silence, so the recording ends once the silence timeout
            // has passed, or at the total timeout when that comes first.
            var length = StopRecordingAfterTimeout && TotalAudioTimeout < AudioSilenceTimeout ? TotalAudioTimeout : AudioSilenceTimeout;
            Task.Delay(length).ContinueWith(_ => { if (_recording == recording) Finish(); });
            return Task.FromResult(recording.Task);
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            if (IsRecording) Finish();
            return Task.CompletedTask;
        }

        void Finish()
        {
            var recording = Interlocked.Exchange(ref _recording, null);
            if (recording == null) return;
            var samples = (int)((DateTime.Now - _started).TotalSeconds * SampleRate);
            _filePath = Path.Combine(Path.GetTempPath(), "recording-" + Guid.NewGuid().ToString("N") + ".wav");
            using (var writer = new BinaryWriter(File.Create(_filePath)))
            {
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples * 2);
                writer.Write("WAVEfmt ".ToCharArray()); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
                writer.Write(SampleRate); writer.Write(SampleRate * 2); writer.Write((short)2); writer.Write((short)16);
                writer.Write("data".ToCharArray()); writer.Write(samples * 2); writer.Write(new byte[samples * 2]);
            }
            recording.TrySetResult(_filePath);
        }

        public string GetAudioFilePath() => _filePath;

        public Stream GetAudioFileStream() => _filePath == null ? null : File.OpenRead(_filePath);
    }

    public class AudioPlayer
    {
        public event EventHandler FinishedPlaying;

        /// <summary>
        /// Plays for the length the WAV header gives and raises FinishedPlaying on the caller's loop.
        /// </summary>
        public void Play(string pathToAudioFile)
        {
            var bytes = File.ReadAllBytes(pathToAudioFile);
            var length = TimeSpan.FromSeconds((double)BitConverter.ToInt32(bytes, 40) / BitConverter.ToInt32(bytes, 28));
            var context = SynchronizationContext.Current;
            Task.Delay(length).ContinueWith(_ =>
            {
                if (context == null) FinishedPlaying?.Invoke(this, EventArgs.Empty);
                else context.Post(state => FinishedPlaying?.Invoke(this, EventArgs.Empty), null);
            });
        }
    }
}
