using System;
using SimpleMusicPlayer.DataModels;

namespace SimpleMusicPlayer.Tools
{
    /// <summary>
    /// Playback contract for one Song at a time: PrepareAudio takes the song, and the remaining
    /// members control its playback, report position and state, and expose a Completion event.
    /// </summary>
    public interface IMusicPlayer
    {
        event EventHandler Completion;
        void PrepareAudio(Song song);
        void Play();
        void Pause();
        void Release();
        void Stop();
        void SkipTo(int msec);
		bool IsPlaying();
		int CurrentPosition();
        Song CurrentSong {get;}
    }
}
