/*
 * Records microphone audio to temporary 3GP/AAC files and plays audio media files through one
 * Android MediaRecorder and one MediaPlayer. Resume releases any existing pair and creates a fresh
 * one. Pause and Dispose release both, and StartRecording and PlayAudio call Resume on demand when
 * their object is null. Failures inside the recording and playback calls are reported through
 * OnError instead of being thrown. RecordingTime is derived from a stopwatch and refreshed once at
 * start, every 300 ms while Recording is true, and once at stop.
 */
using System.Diagnostics;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Net.Shared.Property;
using Android.Media;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class AudioService : IAudioService, System.IDisposable
    {
        private MediaRecorder _recorder;
        private MediaPlayer _player;
        private string _path;
        private readonly Stopwatch _recordingWatch = new Stopwatch();
        private System.Action _onPlayingCompletedHandler;

        public AudioService()
        {
            // The value comes from _recordingWatch, so after StopRecording stops the watch it
            // keeps the final duration until the next recording restarts it.
            RecordingTime = new Cached<System.TimeSpan>(() => System.TimeSpan.FromMilliseconds(_recordingWatch.ElapsedMilliseconds));

            Recording = false;
            Playing = false;
        }

        public event System.EventHandler<System.Exception> OnError;

        public bool Recording { get; private set; }

        public bool Playing { get; private set; }

        public Cached<System.TimeSpan> RecordingTime { get; private set; }

        public void StartRecording()
        {
            try
            {
                if (_recorder == null)
                {
                    // Resume builds both the recorder and the player, and it also clears Playing
                    // and Recording.
                    Resume();
                }

                var fileService = Kernel.Get<IFileService>(true);

                _path = fileService.GenerateFilePath(@".3gp",  FileNature.MediaTemp);
                // MediaRecorder needs this order: audio source, then output format, then encoder
                // and output file, all before Prepare.
                _recorder.SetAudioSource(AudioSource.Mic);
                _recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                _recorder.SetAudioEncoder(AudioEncoder.Aac);
                _recorder.SetOutputFile(_path);

                _recorder.Prepare();
                _recorder.Start();

                Recording = true;
                // Restart zeroes the watch, so each recording's time starts from 0.
                _recordingWatch.Restart();
                RecordingTime.UpdateCache();

                // A Device timer repeats while its callback returns true, so this refresh loop
                // ends on the first tick after Recording turns false.
                Device.StartTimer(System.TimeSpan.FromMilliseconds(300), () =>
                {
                    RecordingTime.UpdateCache();

                    return Recording;
                });
            }
            catch (System.Exception ex)
            {
                // A failure may happen before Recording is set, in which case AbortRecording only
                // resets the recorder back to idle.
                AbortRecording();

                OnError?.Invoke(this, ex);
            }
        }
        private void AbortRecording()
        {
            if (Recording)
            {
                StopRecording();
            }
            else
            {
                _recorder?.Reset();
            }
            Recording = false;
        }
        /// <summary>
        /// Returns null when nothing is recording or when Stop throws. In that second case the
        /// error goes to OnError.
        /// </summary>
        public MediaFile StopRecording()
        {
            if (!Recording)
            {
                return null;
            }

            System.Exception stopError = null;
            try
            {
                _recorder.Stop();
            }
            catch (System.Exception ex)
            {
                stopError = ex;
            }
            // Reset runs whether or not Stop succeeded, so the recorder is idle and can be
            // configured again by the next StartRecording.
            _recorder.Reset();
            Recording = false;

            _recordingWatch.Stop();
            RecordingTime.UpdateCache();

            if (stopError != null)
            {
                OnError?.Invoke(this, stopError);
                return null;
            }

            return new MediaFile
            {
                Type = MediaTypes.Audio,
                FilePath = _path,
                Extension = ".3gp",
                Temporary = true
            };
        }

        public void PlayAudio(MediaFile file, System.Action onCompleted)
        {
            try
            {
                if (_player == null)
                {
                    Resume();
                }

                if (file == null)
                {
                    throw new System.ArgumentNullException(nameof(file));
                }

                if (file.Type != MediaTypes.Audio)
                {
                    throw new System.NotSupportedException(@"Can play only audio files");
                }

                // MediaPlayer must be reset before a new data source is set. Stopping here also
                // fires the previous caller's onCompleted before its handler is replaced.
                AbortPlaying();

                _onPlayingCompletedHandler = onCompleted;
                // Playing is set before the player calls, so if SetDataSource, Prepare or Start
                // throws, AbortPlaying in the catch resets the player and invokes onCompleted.
                Playing = true;

                _player.SetDataSource(file.FilePath);
                _player.Prepare();
                _player.Start();
            }
            catch (System.Exception ex)
            {
                AbortPlaying();

                OnError?.Invoke(this, ex);
            }
        }

        private void AbortPlaying()
        {
            if (Playing)
            {
                StopAudio();
            }
        }

        /// <summary>
        /// The completion handler runs at most once, because it is cleared after the call. A later
        /// StopAudio only resets the player.
        /// </summary>
        public void StopAudio()
        {
            try
            {
                _player?.Reset();

                Playing = false;

                _onPlayingCompletedHandler?.Invoke();
                _onPlayingCompletedHandler = null;
            }
            catch (System.Exception ex)
            {
                Playing = false;

                OnError?.Invoke(this, ex);
            }
        }

        /// <summary>
        /// Wired to Completion in Resume, so a natural end of playback goes through the same path
        /// as a manual stop.
        /// </summary>
        private void PlayCompleted(object sender, System.EventArgs e) => StopAudio();

        /// <summary>
        /// The handler is dropped without being invoked. The next StartRecording or PlayAudio call
        /// recreates both objects through Resume.
        /// </summary>
        public void Pause()
        {
            if (_player != null)
            {
                _player.Completion -= PlayCompleted;
                _player.Release();
                _player.Dispose();
                _player = null;
            }

            if (_recorder != null)
            {
                _recorder.Release();
                _recorder.Dispose();
                _recorder = null;
            }

            _onPlayingCompletedHandler = null;
            Playing = false;
            Recording = false;
        }

        public void Resume()
        {
            Dispose();

            // API level 31 and above use the MediaRecorder constructor that takes a Context.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 31)
            {
                _recorder = new MediaRecorder(Android.App.Application.Context);
            }
            else
            {
                _recorder = new MediaRecorder();
            }
            
            _player = new MediaPlayer();
            _player.Completion += PlayCompleted;

            Playing = false;
            Recording = false;
        }

        /// <summary>
        /// Dispose only releases the native objects, so the service can still be resumed
        /// afterwards.
        /// </summary>
        public void Dispose() => Pause();

        public System.Threading.Tasks.Task<bool> IsPermissionGranted()
        {
           return AppContext.PermissionsCheck<Permissions.Microphone>();
        }
    }
}
