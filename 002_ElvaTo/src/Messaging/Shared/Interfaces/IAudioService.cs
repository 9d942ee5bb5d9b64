/*
 * Contract for recording and playing audio: StartRecording begins, StopRecording returns the media
 * file, PlayAudio calls back when done, with pause, resume, state flags, a recording timer and an
 * error event.
 */
using Messaging.Shared.Models;
using Net.Shared.Property;
using System;
using System.Threading.Tasks;

namespace Messaging.Shared.Interfaces
{
    public interface IAudioService : IDisposable
    {
        event EventHandler<Exception> OnError;
        Task<bool> IsPermissionGranted();

        bool Recording { get; }
        bool Playing { get; }

        Cached<TimeSpan> RecordingTime { get; }

        void StartRecording();
        MediaFile StopRecording();
        void PlayAudio(MediaFile file, Action onCompleted);
        void StopAudio();
        void Pause();
        void Resume();
    }
}
