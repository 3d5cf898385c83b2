using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;

namespace com.renvetro.simplemusicplayer.Services
{
    /// <summary>
    /// Plays the songs that Now Playing hands it: cur is the song to play, with next and prev
    /// beside it. Bound by Now Playing and started by the media buttons' receiver; the state and
    /// the title and artist of the song go through its media session.
    /// </summary>
    [Service]
    [IntentFilter(new[] { ActionPlay, ActionPause, ActionStop, ActionTogglePlayback, ActionNext, ActionPrevious })]
    public class MediaPlayerService : Service
    {
        public const string ActionPlay = "com.xamarin.action.PLAY";
        public const string ActionPause = "com.xamarin.action.PAUSE";
        public const string ActionStop = "com.xamarin.action.STOP";
        public const string ActionTogglePlayback = "com.xamarin.action.TOGGLEPLAYBACK";
        public const string ActionNext = "com.xamarin.action.NEXT";
        public const string ActionPrevious = "com.xamarin.action.PREVIOUS";

        private const int NotificationId = 1;
        private const int PlayingInterval = 1000;

        public MediaPlayer mediaPlayer;
        public MediaControllerCompat mediaControllerCompat;
        // Errors are kept here and written to the log file by Now Playing.
        public string errorLog = "";

        private MediaSessionCompat mediaSession;
        private Handler handler;
        private string curSong, curAlbumArt, nextSong, nextAlbumArt, prevSong, prevAlbumArt;
        // The file the player holds.
        private string playingSong;
        // True from setNextSong until the main loop turns, while cur is the song just handed over.
        private bool handedOver;

        public event StatusChangedEventHandler StatusChanged;
        public event CoverReloadedEventHandler CoverReloaded;
        public event PlayingEventHandler Playing;
        public event BufferingEventHandler Buffering;

        public object Cover { get; private set; }

        public int MediaPlayerState
        {
            get { return mediaControllerCompat.PlaybackState == null ? PlaybackStateCompat.StateNone : mediaControllerCompat.PlaybackState.State; }
        }

        public int Position
        {
            get { return mediaPlayer == null ? -1 : mediaPlayer.CurrentPosition; }
        }

        public int Duration
        {
            get { return mediaPlayer == null ? -1 : mediaPlayer.Duration; }
        }

        /// <summary>
        /// The songs are local files, so a prepared song is buffered whole.
        /// </summary>
        public int Buffered
        {
            get { return Duration; }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            handler = new Handler(Looper.MainLooper);
            mediaSession = new MediaSessionCompat(this, "MediaPlayerService", null, null);
            mediaControllerCompat = mediaSession.Controller;
            UpdatePlaybackState(PlaybackStateCompat.StateStopped);
        }

        public override IBinder OnBind(Intent intent)
        {
            return new MediaPlayerServiceBinder(this);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            switch (intent.Action)
            {
                case ActionPlay:
                    Play();
                    break;
                case ActionPause:
                    Pause();
                    break;
                case ActionStop:
                    Stop();
                    break;
                case ActionTogglePlayback:
                    if (MediaPlayerState == PlaybackStateCompat.StatePlaying)
                        Pause();
                    else
                        Play();
                    break;
                case ActionNext:
                    PlayNext();
                    break;
                case ActionPrevious:
                    PlayPrevious();
                    break;
            }
            return StartCommandResult.Sticky;
        }

        public void setNextSong(string cur, string curArt, string next, string nextArt)
        {
            curSong = cur;
            curAlbumArt = curArt;
            nextSong = next;
            nextAlbumArt = nextArt;
            handedOver = true;
            handler.PostDelayed(() => handedOver = false, 0);
        }

        public void setPrevSong(string prev, string prevArt)
        {
            prevSong = prev;
            prevAlbumArt = prevArt;
        }

        /// <summary>
        /// Resumes the song the player holds, or starts cur with a new player.
        /// </summary>
        public Task Play()
        {
            if (mediaPlayer != null && playingSong == curSong && MediaPlayerState == PlaybackStateCompat.StatePaused)
            {
                mediaPlayer.Start();
                UpdatePlaybackState(PlaybackStateCompat.StatePlaying);
                StartNotification();
                return Task.CompletedTask;
            }
            return StartSong();
        }

        public Task Pause()
        {
            if (mediaPlayer != null && MediaPlayerState == PlaybackStateCompat.StatePlaying)
            {
                mediaPlayer.Pause();
                UpdatePlaybackState(PlaybackStateCompat.StatePaused);
                StartNotification();
                StopForeground(false);
            }
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                mediaPlayer.Release();
                mediaPlayer = null;
                playingSong = null;
            }
            UpdatePlaybackState(PlaybackStateCompat.StateStopped);
            StopForeground(true);
            return Task.CompletedTask;
        }

        public Task Seek(int position)
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.SeekTo(position);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// When cur is the song playing, prev takes it and cur takes next, and SkippingToNext lets
        /// Now Playing step its list and hand the new next. A cur that was just handed over (a new
        /// list or song) is played as it is, also when it is the song playing.
        /// </summary>
        public Task PlayNext()
        {
            if (handedOver)
            {
                return StartSong();
            }
            if (nextSong == null)
            {
                return NoOtherSong();
            }
            if (playingSong != null && playingSong == curSong)
            {
                prevSong = curSong;
                prevAlbumArt = curAlbumArt;
                curSong = nextSong;
                curAlbumArt = nextAlbumArt;
                UpdatePlaybackState(PlaybackStateCompat.StateSkippingToNext);
            }
            return StartSong();
        }

        /// <summary>
        /// As PlayNext, the other way: next takes cur, cur takes prev, and SkippingToPrevious lets
        /// Now Playing hand the new prev.
        /// </summary>
        public Task PlayPrevious()
        {
            if (prevSong == null)
            {
                return NoOtherSong();
            }
            if (playingSong != null && playingSong == curSong)
            {
                nextSong = curSong;
                nextAlbumArt = curAlbumArt;
                curSong = prevSong;
                curAlbumArt = prevAlbumArt;
                UpdatePlaybackState(PlaybackStateCompat.StateSkippingToPrevious);
            }
            return StartSong();
        }

        /// <summary>
        /// With no song to go to, a playing song plays on and a finished one stops.
        /// </summary>
        private Task NoOtherSong()
        {
            if (mediaPlayer != null && mediaPlayer.IsPlaying)
            {
                return Task.CompletedTask;
            }
            return Stop();
        }

        private Task StartSong()
        {
            if (curSong == null)
            {
                return Stop();
            }
            try
            {
                if (mediaPlayer == null)
                {
                    mediaPlayer = new MediaPlayer();
                    mediaPlayer.Completion += (sender, e) => PlayNext();
                }
                else
                {
                    mediaPlayer.Reset();
                }
                playingSong = curSong;
                mediaPlayer.SetDataSource(curSong);
                // Each song passes through Buffering, so a song started while another plays
                // changes the state too.
                UpdatePlaybackState(PlaybackStateCompat.StateBuffering);
                mediaPlayer.Prepare();
                mediaPlayer.Start();
                Buffering?.Invoke(this, EventArgs.Empty);

                Cover = BitmapFactory.DecodeFile(curAlbumArt);
                CoverReloaded?.Invoke(this, EventArgs.Empty);
                setMetaData();
                UpdatePlaybackState(PlaybackStateCompat.StatePlaying);
                StartNotification();
                handler.RemoveCallbacks(Tick);
                handler.PostDelayed(Tick, PlayingInterval);
            }
            catch (Exception e)
            {
                errorLog += DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": MediaPlayerService : " + e.ToString() + "\n";
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises Playing while the song plays, for the seek bar and the times.
        /// </summary>
        private void Tick()
        {
            if (mediaPlayer != null && MediaPlayerState == PlaybackStateCompat.StatePlaying)
            {
                Playing?.Invoke(this, EventArgs.Empty);
            }
            if (mediaPlayer != null)
            {
                handler.PostDelayed(Tick, PlayingInterval);
            }
        }

        /// <summary>
        /// Puts the title and artist of the song the player holds into the session.
        /// </summary>
        public void setMetaData()
        {
            try
            {
                var retriever = new MediaMetadataRetriever();
                retriever.SetDataSource(playingSong ?? curSong);
                var metadata = new MediaMetadataCompat.Builder()
                    .PutString(MediaMetadataCompat.MetadataKeyTitle, retriever.ExtractMetadata(MetadataKey.Title))
                    .PutString(MediaMetadataCompat.MetadataKeyArtist, retriever.ExtractMetadata(MetadataKey.Artist))
                    .Build();
                retriever.Release();
                mediaSession.SetMetadata(metadata);
            }
            catch (Exception e)
            {
                errorLog += DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": setMetaData : " + e.ToString() + "\n";
            }
        }

        private void UpdatePlaybackState(int state)
        {
            mediaSession.SetPlaybackState(new PlaybackStateCompat.Builder()
                .SetState(state, Position, 1.0f)
                .SetActions(PlaybackStateCompat.ActionPlayPause | PlaybackStateCompat.ActionSkipToNext | PlaybackStateCompat.ActionSkipToPrevious | PlaybackStateCompat.ActionStop)
                .Build());
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The notification shows the song with previous, play or pause, and next, whose intents
        /// come back to OnStartCommand.
        /// </summary>
        private void StartNotification()
        {
            var metadata = mediaControllerCompat.Metadata;
            bool playing = MediaPlayerState == PlaybackStateCompat.StatePlaying;
            var notification = new NotificationCompat.Builder(this)
                .SetContentTitle(metadata == null ? null : metadata.GetString(MediaMetadataCompat.MetadataKeyTitle))
                .SetContentText(metadata == null ? null : metadata.GetString(MediaMetadataCompat.MetadataKeyArtist))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentIntent(PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), PendingIntentFlags.UpdateCurrent))
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetStyle(new Android.Support.V4.Media.App.NotificationCompat.MediaStyle()
                    .SetMediaSession(mediaSession.SessionToken)
                    .SetShowActionsInCompactView(new int[] { 0, 1, 2 }))
                .AddAction(NotificationAction(Android.Resource.Drawable.IcMediaPrevious, "Previous", ActionPrevious))
                .AddAction(playing ? NotificationAction(Android.Resource.Drawable.IcMediaPause, "Pause", ActionPause)
                                   : NotificationAction(Android.Resource.Drawable.IcMediaPlay, "Play", ActionPlay))
                .AddAction(NotificationAction(Android.Resource.Drawable.IcMediaNext, "Next", ActionNext))
                .Build();
            StartForeground(NotificationId, notification);
        }

        private NotificationCompat.Action NotificationAction(int icon, string title, string action)
        {
            var intent = new Intent(this, typeof(MediaPlayerService));
            intent.SetAction(action);
            var pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.UpdateCurrent);
            return new NotificationCompat.Action.Builder(icon, title, pendingIntent).Build();
        }

        public override void OnDestroy()
        {
            Stop();
            base.OnDestroy();
        }
    }

    /// <summary>
    /// What OnBind hands the fragment that binds.
    /// </summary>
    public class MediaPlayerServiceBinder : Binder
    {
        private readonly MediaPlayerService service;

        public MediaPlayerServiceBinder(MediaPlayerService service)
        {
            this.service = service;
        }

        public MediaPlayerService GetMediaPlayerService()
        {
            return service;
        }
    }
}
