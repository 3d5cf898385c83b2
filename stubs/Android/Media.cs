// Stand-in: android.media. The player plays no sound but keeps time on the device's clock; tags
// and durations are read with TagLibSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Media
{
    /// <summary>
    /// MediaPlayer's states as Android has them. A data source or prepare call in the wrong state
    /// throws IllegalStateException; the transport calls instead put the player in its error
    /// state, as Android's native player does.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private enum State { Idle, Initialized, Prepared, Started, Paused, Stopped, Completed, Released, Error }

        private State state = State.Idle;
        private string path;
        private int duration;
        private long position;
        private long startedAt;
        private Action completion;

        public event EventHandler Completion;

        private float volume = 1.0f;

        /// <summary>What the device would sound now: the file of each playing player and its volume.</summary>
        public static IEnumerable<string> Sounding
        {
            get
            {
                lock (players)
                {
                    return players.Where(p => p.IsPlaying)
                        .Select(p => System.IO.Path.GetFileName(p.path) + " at " + (int)Math.Round(p.volume * 100) + "%").ToList();
                }
            }
        }

        private static readonly List<MediaPlayer> players = new List<MediaPlayer>();

        public MediaPlayer()
        {
            lock (players)
            {
                players.Add(this);
            }
        }

        public bool IsPlaying { get { return state == State.Started; } }

        public int Duration { get { return duration; } }

        public int CurrentPosition
        {
            get
            {
                long now = state == State.Started ? position + StandIn.Os.Loop.Now - startedAt : position;
                return (int)Math.Min(now, duration);
            }
        }

        private void Expect(string call, params State[] states)
        {
            if (Array.IndexOf(states, state) < 0)
            {
                throw new Java.Lang.IllegalStateException(call + " called in state " + state);
            }
        }

        private bool Valid(params State[] states)
        {
            if (Array.IndexOf(states, state) < 0)
            {
                CancelCompletion();
                state = State.Error;
                return false;
            }
            return true;
        }

        public void SetDataSource(string path)
        {
            Expect("setDataSource", State.Idle);
            if (!System.IO.File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(path + ": open failed: ENOENT (No such file or directory)");
            }
            this.path = path;
            state = State.Initialized;
        }

        public void Prepare()
        {
            Expect("prepare", State.Initialized, State.Stopped);
            duration = StandIn.Tags.Duration(path);
            if (duration < 0)
            {
                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            }
            position = 0;
            state = State.Prepared;
        }

        public void Start()
        {
            if (!Valid(State.Prepared, State.Started, State.Paused, State.Completed))
            {
                return;
            }
            if (state == State.Completed)
            {
                position = 0;
            }
            if (state != State.Started)
            {
                startedAt = StandIn.Os.Loop.Now;
                state = State.Started;
                ScheduleCompletion();
            }
        }

        public void Pause()
        {
            if (!Valid(State.Started, State.Paused))
            {
                return;
            }
            position = CurrentPosition;
            state = State.Paused;
            CancelCompletion();
        }

        public void Stop()
        {
            if (!Valid(State.Prepared, State.Started, State.Paused, State.Stopped, State.Completed))
            {
                return;
            }
            position = 0;
            state = State.Stopped;
            CancelCompletion();
        }

        public void SeekTo(int msec)
        {
            if (!Valid(State.Prepared, State.Started, State.Paused, State.Completed))
            {
                return;
            }
            position = Math.Max(0, Math.Min(msec, duration));
            startedAt = StandIn.Os.Loop.Now;
            if (state == State.Started)
            {
                ScheduleCompletion();
            }
        }

        public void Reset()
        {
            CancelCompletion();
            state = State.Idle;
            path = null;
            position = 0;
        }

        public void Release()
        {
            CancelCompletion();
            state = State.Released;
            lock (players)
            {
                players.Remove(this);
            }
        }

        /// <summary>
        /// Only the left volume is kept and the right one is ignored, unlike MediaPlayer, which
        /// sets each channel on its own.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume)
        {
            volume = leftVolume;
        }

        /// <summary>
        /// This does nothing, unlike MediaPlayer, which holds a wake lock of this mode while
        /// playing.
        /// </summary>
        public void SetWakeMode(Context context, OS.WakeLockFlags mode)
        {
        }

        private void ScheduleCompletion()
        {
            CancelCompletion();
            completion = () =>
            {
                completion = null;
                position = duration;
                state = State.Completed;
                Completion?.Invoke(this, EventArgs.Empty);
            };
            StandIn.Os.Loop.Post(completion, duration - position);
        }

        private void CancelCompletion()
        {
            if (completion != null)
            {
                StandIn.Os.Loop.Remove(completion);
                completion = null;
            }
        }
    }

    public enum Stream
    {
        Music = 3,
    }

    public enum AudioFocus
    {
        Gain = 1,
        Loss = -1,
        LossTransient = -2,
        LossTransientCanDuck = -3,
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1,
    }

    /// <summary>
    /// Audio focus goes to the last app that asked; the device takes it away and gives it back.
    /// </summary>
    public class AudioManager : Java.Lang.Object
    {
        public const string ActionAudioBecomingNoisy = "android.media.AUDIO_BECOMING_NOISY";

        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }

        public static IOnAudioFocusChangeListener FocusHolder { get; private set; }

        /// <summary>
        /// The stream type and hint are ignored and focus is always granted, unlike AudioManager,
        /// which can answer Failed, for instance during a phone call.
        /// </summary>
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener listener, Stream streamType, AudioFocus durationHint)
        {
            FocusHolder = listener;
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener listener)
        {
            if (FocusHolder == listener)
            {
                FocusHolder = null;
            }
            return AudioFocusRequest.Granted;
        }
    }

    public enum MetadataKey
    {
        Album = 1,
        Artist = 2,
        Title = 7,
        AlbumArtist = 13,
    }

    /// <summary>Reads a file's tags with TagLibSharp.</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        private string path;

        public void SetDataSource(Java.IO.FileDescriptor fd)
        {
            SetDataSource(fd.FilePath);
        }

        public void SetDataSource(string path)
        {
            if (StandIn.Tags.Duration(path) < 0)
            {
                throw new Java.Lang.RuntimeException("setDataSource failed: status = 0x80000000");
            }
            this.path = path;
        }

        public string ExtractMetadata(MetadataKey keyCode)
        {
            switch (keyCode)
            {
                case MetadataKey.Album: return StandIn.Tags.Read(path, "album");
                case MetadataKey.Artist: return StandIn.Tags.Read(path, "artist");
                case MetadataKey.Title: return StandIn.Tags.Read(path, "title");
                case MetadataKey.AlbumArtist: return StandIn.Tags.Read(path, "album_artist");
            }
            return null;
        }

        public void Release()
        {
            path = null;
        }
    }

    public static class MediaMetadata
    {
        public const string MetadataKeyTitle = "android.media.metadata.TITLE";
        public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
        public const string MetadataKeyAlbum = "android.media.metadata.ALBUM";
        public const string MetadataKeyAlbumArtist = "android.media.metadata.ALBUM_ARTIST";
    }
}

namespace StandIn
{
    /// <summary>
    /// Tags and durations of audio files, read with TagLibSharp for the retrievers and the player.
    /// </summary>
    public static class Tags
    {
        /// <summary>The duration in ms, or -1 for a file that is no audio.</summary>
        public static int Duration(string path)
        {
            try
            {
                using (var file = TagLib.File.Create(path))
                {
                    if ((file.Properties.MediaTypes & TagLib.MediaTypes.Audio) == 0)
                    {
                        return -1;
                    }
                    return (int)file.Properties.Duration.TotalMilliseconds;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The tag values as Android's retrievers name them, null where the file has none.
        /// </summary>
        public static string Read(string path, string key)
        {
            using (var file = TagLib.File.Create(path))
            {
                TagLib.Tag tag = file.Tag;
                switch (key)
                {
                    case "title": return Empty(tag.Title);
                    case "album": return Empty(tag.Album);
                    case "artist": return Empty(tag.FirstPerformer);
                    case "album_artist": return Empty(tag.FirstAlbumArtist);
                    case "genre": return Empty(tag.FirstGenre);
                    case "date": return tag.Year == 0 ? null : tag.Year.ToString();
                    case "duration": return ((int)file.Properties.Duration.TotalMilliseconds).ToString();
                }
                return null;
            }
        }

        private static string Empty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
