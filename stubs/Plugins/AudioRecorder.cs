// Stand-in for Plugin.AudioRecorder: the recorder writes a WAV of silence (16-bit mono, 16 kHz) as long as the
// recording ran into the app's data folder; the player reads a file and raises FinishedPlaying when it has played.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        internal const int SampleRate = 16000;

        readonly object gate = new object();
        readonly Stopwatch clock = new Stopwatch();
        TaskCompletionSource<string> recording;
        CancellationTokenSource timeout;

        public bool StopRecordingAfterTimeout { get; set; }
        public TimeSpan TotalAudioTimeout { get; set; }
        public bool StopRecordingOnSilence { get; set; }
        public TimeSpan AudioSilenceTimeout { get; set; }

        public bool IsRecording { get; private set; }

        // The WAV of the current or last recording; null before the first one.
        public string FilePath { get; private set; }

        public string GetAudioFilePath()
        {
            return FilePath;
        }

        // Starts recording. The returned inner task completes with FilePath once the recording has stopped, by
        // StopRecording or by a timeout: the total one, and the silence one, since there is no sound to hear here.
        public Task<Task<string>> StartRecording()
        {
            lock (gate)
            {
                if (IsRecording)
                {
                    return Task.FromResult(recording.Task);
                }
                FilePath = DataFolder.UniquePath(DataFolder.Get(), "ARS_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".wav");
                // Holds the name until StopRecording writes the WAV.
                File.Create(FilePath).Dispose();
                recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                IsRecording = true;
                clock.Restart();

                var limit = Timeout.InfiniteTimeSpan;
                if (StopRecordingAfterTimeout)
                {
                    limit = TotalAudioTimeout;
                }
                if (StopRecordingOnSilence && (limit == Timeout.InfiniteTimeSpan || AudioSilenceTimeout < limit))
                {
                    limit = AudioSilenceTimeout;
                }
                timeout = new CancellationTokenSource();
                if (limit != Timeout.InfiniteTimeSpan)
                {
                    var current = recording;
                    Task.Delay(limit, timeout.Token).ContinueWith(t => Stop(current), TaskContinuationOptions.OnlyOnRanToCompletion);
                }
                return Task.FromResult(recording.Task);
            }
        }

        // Stops recording and writes the WAV; does nothing when not recording. The app always passes true.
        public Task StopRecording(bool continueProcessing = true)
        {
            return Stop(null);
        }

        // Stops the recording in progress, or only the given one when a timeout asks.
        Task Stop(TaskCompletionSource<string> only)
        {
            TaskCompletionSource<string> finished;
            lock (gate)
            {
                if (!IsRecording || (only != null && only != recording))
                {
                    return Task.CompletedTask;
                }
                clock.Stop();
                timeout.Cancel();
                try
                {
                    WriteSilence(FilePath, clock.Elapsed);
                }
                catch (Exception ex)
                {
                    IsRecording = false;
                    recording.TrySetException(ex);
                    throw;
                }
                IsRecording = false;
                finished = recording;
            }
            finished.TrySetResult(FilePath);
            return Task.CompletedTask;
        }

        static void WriteSilence(string path, TimeSpan duration)
        {
            var samples = (int)(duration.TotalSeconds * SampleRate);
            var dataSize = samples * 2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                writer.Write(new byte[dataSize]);
            }
        }
    }

    public class AudioPlayer
    {
        public event EventHandler FinishedPlaying;

        // Reads the file (throws when it is missing) and raises FinishedPlaying on another thread once its length
        // has played: a WAV's duration from its header, at once for anything else.
        public void Play(string pathToAudioFile)
        {
            var content = File.ReadAllBytes(pathToAudioFile);
            var duration = WavDuration(content);
            Task.Run(async () =>
            {
                await Task.Delay(duration).ConfigureAwait(false);
                FinishedPlaying?.Invoke(this, EventArgs.Empty);
            });
        }

        static TimeSpan WavDuration(byte[] content)
        {
            if (content.Length < 44 || Encoding.ASCII.GetString(content, 0, 4) != "RIFF" || Encoding.ASCII.GetString(content, 8, 4) != "WAVE")
            {
                return TimeSpan.Zero;
            }
            var byteRate = BitConverter.ToInt32(content, 28);
            if (byteRate <= 0)
            {
                return TimeSpan.Zero;
            }
            return TimeSpan.FromSeconds((double)(content.Length - 44) / byteRate);
        }
    }
}
