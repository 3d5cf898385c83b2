using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Util;
using SimpleMusicPlayer.Services;
using System;

namespace SimpleMusicPlayer.Droid.Services
{
    /// <summary>
    /// Bound as a started service only, since OnBind returns null; the browse and media-button
    /// filters let the system deliver media intents here.
    /// </summary>
    [Service]
    [IntentFilter(new string[] { "android.media.browse.MediaBrowserService" })]
    [IntentFilter(new string[] { Intent.ActionMediaButton })]
    public class PlayerService : Service, AudioManager.IOnAudioFocusChangeListener
    {
        private static readonly string TAG = "PlayerService";

        // StartForeground rejects an id of 0, and OnDestroy cancels this same id, so both must
        // keep one shared value.
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000; // number can't be 0!!!

        public const string ACTION_START_SERVICE = "START_SERVICE";
        public const string ACTION_STOP_SERVICE = "STOP_SERVICE";
        public const string ACTION_ON_PLAY = "ON_PLAY";
        public const string ACTION_ON_PAUSE = "ON_PAUSE";
        public const string ACTION_ON_STOP = "ON_STOP";
        public const string ACTION_ON_NEXT = "ON_NEXT";
        public const string ACTION_ON_PREVIOUS = "ON_PREVIOUS";

        // Private actions come from the notification buttons and drive the player directly, while
        // the public ON_ actions come from the app and also update the notification and foreground
        // state.
        private const string ACTION_PLAY = "ACTION_PLAY";
        private const string ACTION_PAUSE = "ACTION_PAUSE";
        private const string ACTION_STOP = "ACTION_STOP";
        private const string ACTION_NEXT = "ACTION_NEXT";
        private const string ACTION_PREVIOUS = "ACTION_PREVIOUS";

        public const string ACTION_MAIN_ACTIVITY = "MAIN_ACTIVITY";

        bool VolumeLowered; // To know if volume is lowered.

        bool isStarted; // To know if service is started.
        bool isPlaying; // To know if player is playing song.
        bool hasAudioFocus; // To know if app has the audio focus.
        bool stoppedPlayingLostFocus; // To know if player was stopped
                                      // because audio focus was lost.

        NotificationManager notificationManager; // to display current playing music on top notification bar.

        MusicPlayerService mPlayerService;

        MusicBroadcastReceiver audioNoisyReceiver;

        IntentFilter audioNoisyIntentFilter = new IntentFilter(AudioManager.ActionAudioBecomingNoisy);
        IntentFilter mediaButtonIntentFilter = new IntentFilter(Intent.ActionMediaButton);

        volatile bool audioNoisyReceiverRegistered = false;

        private MediaSessionCompat mSession;
        private MediaSessionCallback mSessionCallBack;

        private PlaybackStateCompat playbackState;

        # region Media Service Methods

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Before API 21 media button presses arrive as intents, so they are handed to the
            // session here. On newer releases the session receives them itself.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                MediaButtonReceiver.HandleIntent(mSession, intent);
            }

            // Throws if the service is restarted with a null intent. This cannot come from a
            // redelivery, because the service returns NotSticky.
            switch (intent.Action)
            {
                // Starts the service.
                case ACTION_START_SERVICE:
                    if (isStarted == false)
                    {
                        Android.Util.Log.Info(TAG, "OnStartCommand: The service is starting.");

                        // Represents that the service started.
                        isStarted = true;
                    }

                    else
                    {
                        Android.Util.Log.Info(TAG, "OnStartCommand: The service is already running.");
                    }
                    break;

                // Stops the service.
                case ACTION_STOP_SERVICE:
                    Android.Util.Log.Info(TAG, "OnStartCommand: The service is stopping.");

                    // Focus and the noisy receiver go first, as OnDestroy skips them once
                    // isStarted is false.
                    StopImplementation();

                    // Represents that the service stopped.
                    isStarted = false;

                    // Remove the notification.
                    StopSelf();
                    break;

                // Plays the song.
                case ACTION_ON_PLAY:
                    if (isStarted == false)
                    {
                        Android.Util.Log.Info(TAG, "ACTION_ON_PLAY: The service is starting.");

                        // Represents that the service started.
                        isStarted = true;
                    }
                    else
                    {
                        Android.Util.Log.Info(TAG, "ACTION_ON_PLAY: The service is already running.");
                    }

                    // We need to change the play and pause button on the
                    // notification.
                    PlayImplementation();
                    break;

                // Pauses the song.
                case ACTION_ON_PAUSE:
                    Android.Util.Log.Info(TAG, "ACTION_ON_PAUSE: ");

                    // We need to change the play and pause button on the
                    // notification.
                    PauseImplementation();
                    break;

                // Stops the service and music player.
                case ACTION_ON_STOP:
                    Android.Util.Log.Info(TAG, "ACTION_ON_STOP: The service is stopping.");

                    // Stop the music player.
                    StopImplementation();
                    Stop();
                    break;

                case ACTION_PLAY:
                    Play();
                    break;

                case ACTION_PAUSE:
                    Pause();
                    break;

                case ACTION_STOP:
                    Stop();
                    break;

                case ACTION_PREVIOUS:
                    Previous();
                    break;

                case ACTION_NEXT:
                    Next();
                    break;
            }

            // NotSticky means the system does not recreate the service after killing it, so
            // playback is not restarted on its own.
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        // Registers the unplug receiver first so that a headphone unplug during focus negotiation
        // still pauses playback. It then refreshes the session state and metadata before building
        // the notification, which reads them back from the session controller.
        private void PlayImplementation()
        {
            RegisterAudioNoisyReceiver();

            // Set the isPlaying truthy.
            isPlaying = true;
            
            // If focus is refused, the player is paused, but isPlaying stays true, so the
            // notification still shows the Pause button.
            if (!hasAudioFocus)
            {
                // Request the app to have the audio focus.
                if (((AudioManager)GetSystemService(Context.AudioService)).RequestAudioFocus(this, Stream.Music, AudioFocus.Gain) == AudioFocusRequest.Granted)
                {
                    hasAudioFocus = true;
                    mSession.Active = true;
                }
                else
                {
                    Pause();
                }
            }

            // Change the Button to pause.
            UpdatePlaybackState();

            // Update the metadata for the Top Notification Bar
            UpdateSessionMetaData();

            // Update the Notification on the TOP notification bar.
            Notification notification = CreateForegroundNotification();
            StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
        }

        // StartForeground runs again so the notification shows the Play button.
        // StopForeground(false) then drops foreground status but keeps the notification, so paused
        // playback stays controllable yet the service can be killed.
        private void PauseImplementation()
        {
            // Unregister the Headphones unplug receiver.
            UnregisterAudioNoisyReceiver();

            // Set the isPlaying false.
            isPlaying = false;

            // Change the buttons and info on the Top Notification Bar
            UpdatePlaybackState();
            
            // Update the metadata for the Top Notification Bar
            UpdateSessionMetaData();
            
            // Update the Notification on the TOP notification bar.
            Notification notification = CreateForegroundNotification();
            StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
            

            // Make the service remove from the foregroung.
            // We have to put "false" where we don't want to
            // remove the notification if playback is paused.
            StopForeground(false);
        }

        // Focus and the noisy receiver are released before StopSelf, so no focus callback or
        // unplug event reaches a stopping service.
        private void StopImplementation()
        {
            // Abandon Audio Focus.
            AudioManager audio = (AudioManager)GetSystemService(AudioService);
            audio.AbandonAudioFocus(this);
            UnregisterAudioNoisyReceiver();

            // Set isStarted to false, isPlaying to false.
            isStarted = false;
            isPlaying = false;

            // Stop the service.
            StopSelf();

            // Deactivating the session stops media buttons routing here once playback has stopped.
            mSession.Active = false;

            // Remove the Top Notification Bar
            StopForeground(false);
        }

        # region Music Player Actions

        // These go straight to the shared playlist and do not touch isPlaying or the notification,
        // which only the Implementation methods update.
        public void Play()
        {
            mPlayerService.CurrentPlaylist.PlaySong();
        }

        public void Pause()
        {
            mPlayerService.CurrentPlaylist.PauseSong();
        }

        public void Stop()
        {
            mPlayerService.CurrentPlaylist.StopSong();
        }

        public void Previous()
        {
            mPlayerService.CurrentPlaylist.PreviousSong();
        }

        public void Next()
        {
            mPlayerService.CurrentPlaylist.NextSong();
        }

        # endregion

        # region Audio Focus

        // Losing focus while playing sets stoppedPlayingLostFocus so that the next Gain resumes
        // playback. Losing focus while paused leaves playback paused after Gain.
        public void OnAudioFocusChange(
            [GeneratedEnum] AudioFocus focusChange)
        {
            switch (focusChange)
            {
                // Used to notify the app when audio focus is lost with no
                // guarantee of getting it back soon.
                case AudioFocus.Loss:
                // Used to notify the app when audio focus is lost for an
                // indeterminate duration or there is a need to cease audio
                // related activity immediately.
                case AudioFocus.LossTransient:
                    hasAudioFocus = false;
                    if(isPlaying)
                    {
                        stoppedPlayingLostFocus = true;
                        Pause();
                    }
                    break;

                // Used to notify the app when it is possible to duck, that is 
                // play at a low volume. This should be the case if the 
                // interrupting sound is non-music and brief. An example is 
                // driving level guidance.
                case AudioFocus.LossTransientCanDuck:
                    // Ducking leaves hasAudioFocus true, and only the next Gain restores the
                    // volume.
                    DuckVolume();
                    VolumeLowered = true;
                    break;

                // Used to notify the app when it gains the audio focus.
                case AudioFocus.Gain:
                    // Return the d normal audio if the ducking took effect.
                    hasAudioFocus = true;
                    if(VolumeLowered)
                    {
                        NormalVolume();
                        VolumeLowered = false;
                    }

                    // The flag is cleared before Play so a second Gain cannot resume twice.
                    if(stoppedPlayingLostFocus)
                    {
                        stoppedPlayingLostFocus = false;
                        Play();
                    }
                    break;
            }
        }

        # endregion

        // The flag guards against registering twice, which would deliver each broadcast twice, and
        // against unregistering a receiver that is not registered, which throws.
        private void RegisterAudioNoisyReceiver()
        {
            if (!audioNoisyReceiverRegistered)
            {
                RegisterReceiver(audioNoisyReceiver, audioNoisyIntentFilter);
                audioNoisyReceiverRegistered = true;
            }
        }

        private void UnregisterAudioNoisyReceiver()
        {
            if (audioNoisyReceiverRegistered)
            {
                UnregisterReceiver(audioNoisyReceiver);
                audioNoisyReceiverRegistered = false;
            }
        }
        # endregion

        # region Volume Management
        private void DuckVolume()
        {
            // The cast assumes the playlist player is a MusicController. Any other type throws
            // InvalidCastException here, while a null player is simply skipped.
            Droid.Tools.MusicController controller = (Droid.Tools.MusicController)mPlayerService.CurrentPlaylist.GetMusicPlayer();

            if (controller != null)
            {
                controller.VolumeToDuck();
            }
        }

        private void NormalVolume()
        {
            Droid.Tools.MusicController controller = (Droid.Tools.MusicController)mPlayerService.CurrentPlaylist.GetMusicPlayer();

            if (controller != null)
            {
                controller.VolumeToNormal();
            }
        }
        # endregion

        // Unlike the volume methods, this does not check the controller for null. The listed
        // actions decide which transport controls the system offers for the session.
        private void UpdatePlaybackState()
        {
            Droid.Tools.MusicController controller = (Droid.Tools.MusicController)mPlayerService.CurrentPlaylist.GetMusicPlayer();

            PlaybackStateCompat.Builder stateBuilder = new PlaybackStateCompat.Builder()
                            .SetState(isPlaying ? PlaybackStateCompat.StatePlaying : PlaybackStateCompat.StatePaused,
                            controller.CurrentPosition(), 1.0f)
                            .SetActions(PlaybackStateCompat.ActionPlayPause |
                                          PlaybackStateCompat.ActionSkipToNext |
                                          PlaybackStateCompat.ActionSkipToPrevious |
                                          PlaybackStateCompat.ActionStop);

            mSession.SetPlaybackState(stateBuilder.Build());
        }

        // CurrentSong must be non-null here and in CreateForegroundNotification, or building the
        // metadata throws.
        private void UpdateSessionMetaData()
        {
            SimpleMusicPlayer.DataModels.Song song = mPlayerService.MusicPlayer.CurrentSong;

            MediaMetadataCompat.Builder builder = new MediaMetadataCompat.Builder();
            builder.PutString(MediaMetadata.MetadataKeyAlbumArtist, song.Artist);
            builder.PutString(MediaMetadata.MetadataKeyAlbum, song.Album) ;
            builder.PutString(MediaMetadata.MetadataKeyTitle, song.Title);
            MediaMetadataCompat metadata = builder.Build();

            mSession.SetMetadata(metadata);
        }

        // Method that creates the Top Notification bar.
        private Notification CreateForegroundNotification()
        {
            // Initialize a MediaControllerCompat to get the information from the Media Session
            MediaControllerCompat controller = mSession.Controller;
            PlaybackStateCompat stateObject = controller.PlaybackState;

            NotificationCompat.Builder builder = new NotificationCompat.Builder(this);

            SimpleMusicPlayer.DataModels.Song playingSong = mPlayerService.MusicPlayer.CurrentSong;

            // Creating the notification action to change activity.
            builder.SetContentTitle(playingSong.Title)
                    .SetContentText(playingSong.Album)
                    .SetSubText(playingSong.Artist)
                    .SetContentIntent(BuildIntentToShowMainActivity())
                    .SetDeleteIntent(BuildDeleteIntent())
                    .SetVisibility(NotificationCompat.VisibilityPublic)
                    .SetSmallIcon(Resource.Mipmap.icon)
                    .SetStyle(new Android.Support.V4.Media.App.NotificationCompat.MediaStyle()
                        .SetMediaSession(mSession.SessionToken)
                        .SetShowActionsInCompactView(new int[] { 1 })
                        .SetShowCancelButton(true)
                        .SetCancelButtonIntent(MediaButtonReceiver.BuildMediaButtonPendingIntent(this, PlaybackStateCompat.ActionStop)))
                    .AddAction(BuildActionCompat(Android.Resource.Drawable.IcMediaPrevious, "Previous", ACTION_PREVIOUS))
                    .AddAction(CreatePlayPauseButton())
                    .AddAction(BuildActionCompat(Android.Resource.Drawable.IcMediaNext, "Next", ACTION_NEXT));

            // Returns built notification.
            return builder.Build();
        }

        private PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetAction(ACTION_MAIN_ACTIVITY);
            // UpdateCurrent reuses request code 0, so later notifications replace the extras of
            // the existing pending intent rather than creating a new one.
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);

            var pendingIntent = PendingIntent.GetActivity(
                this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);

            return pendingIntent;
        }

        private PendingIntent BuildDeleteIntent()
        {
            var notificationIntent = new Intent(this, typeof(PlayerService));
            notificationIntent.SetAction(ACTION_ON_STOP);

            // Swiping the notification away sends ON_STOP, which stops the player and the service.
            var pendingIntent = PendingIntent.GetService(this, 0, notificationIntent, PendingIntentFlags.CancelCurrent);

            return pendingIntent;
        }

        private NotificationCompat.Action CreatePlayPauseButton()
        {
            if (isPlaying == true)
            {
                return (BuildActionCompat(Android.Resource.Drawable.IcMediaPause, "Pause", ACTION_PAUSE));
            }

            else
            {
                return (BuildActionCompat(Android.Resource.Drawable.IcMediaPlay, "Play", ACTION_PLAY));
            }
        }

        // Method to create the buttons for the notification.
        private NotificationCompat.Action BuildActionCompat(int icon, string title, string action)
        {
            // All actions share request code 0. Intents that differ only in action are still
            // distinct PendingIntents, so each button keeps its own action. CancelCurrent
            // invalidates the pending intent handed out by the previous build.
            var servicePlayIntent = new Intent(this, GetType());
            servicePlayIntent.SetAction(action);
            var pendingPlayIntent = PendingIntent.GetService(
                this,
                0,
                servicePlayIntent,
                PendingIntentFlags.CancelCurrent);

            var builder = new NotificationCompat.Action.Builder(icon, title, pendingPlayIntent);

            return builder.Build();
        }

        # region Activity Events
        /// <summary>
        ///      Sets up the service from the TOP notification bar.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate(); // Called by the system when the service is first
                             // created. Do not call if service is already
                             // running.

            Android.Util.Log.Info(TAG, "OnCreate: ");

            // Get instance of the MusicPlayerService.
            mPlayerService = MusicPlayerService.Instance;

            // Register the receiver of audio becoming noisy. Happens when
            // headphones are unplugged while music is playing.
            audioNoisyReceiver = new MusicBroadcastReceiver
            {
                OnReceiveImpl = (context, intent) =>
                {
                    // Pauses only while playing. It calls Pause, not PauseImplementation, so the
                    // notification is not refreshed here.
                    if (AudioManager.ActionAudioBecomingNoisy == intent.Action)
                    {
                        if (isPlaying)
                        {
                            Pause();
                        }
                    }
                }
            };
            
            // Get the Notification Manager.
            notificationManager = (NotificationManager)GetSystemService(NotificationService);

            // Create the instance of Media Session and Media Session Callbacks.
            ComponentName mediaButtonReceiver = new ComponentName(this, Java.Lang.Class.FromType(typeof(MediaButtonReceiver)).Name);
            // The MediaButtonReceiver component lets media buttons reach the session on older
            // releases.
            mSession = new MediaSessionCompat(this, TAG, mediaButtonReceiver, null);
            mSessionCallBack = new MediaSessionCallback(this);
            mSession.SetCallback(mSessionCallBack);

            // Gets the playback state.
            playbackState = mSession.Controller.PlaybackState;

            // Enable callbacks from MediaButtons and TransportControls.
            mSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons | MediaSessionCompat.FlagHandlesTransportControls);

            // Set an inital PlaybackState with ACTION_PLAY, so Media buttons can start the player.
            PlaybackStateCompat.Builder stateBuilder = new PlaybackStateCompat.Builder()
                 .SetActions(PlaybackStateCompat.ActionPlayPause |
                           PlaybackStateCompat.ActionSkipToNext |
                           PlaybackStateCompat.ActionSkipToPrevious |
                           PlaybackStateCompat.ActionStop);
            mSession.SetPlaybackState(stateBuilder.Build());
        }

        public override void OnDestroy()
        {
            Android.Util.Log.Debug(TAG, "Has been disposed.");

            // StopImplementation runs only for a started service. The notification is cancelled
            // either way.
            if(isStarted)
            {
                // Stop the music player.
                StopImplementation();
            }

            // Dispose the notification in top notification bar.
            NotificationManager notificationManager =
                (NotificationManager)GetSystemService(NotificationService);
            notificationManager.Cancel(SERVICE_RUNNING_NOTIFICATION_ID);

            // Set isStarted to false.
            isStarted = false;

            // Clean instance of services.
            ClearInstances();

            // The session made in OnCreate goes with the service.
            mSession.Release();

            base.OnDestroy();
            Android.Util.Log.Info(TAG, "OnDestroy: The started service is shutting down.");
        }

        private void ClearInstances()
        {
            mPlayerService = null;
		}

        # endregion
    }

    /// <summary>
    /// Forwards broadcasts to a delegate. OnReceiveImpl must be set before registering, or
    /// OnReceive throws.
    /// </summary>
    class MusicBroadcastReceiver : BroadcastReceiver
    {
        public System.Action<Context, Intent> OnReceiveImpl { get; set; }
        public override void OnReceive(Context context, Intent intent)
        {
            OnReceiveImpl(context, intent);
        }
    }

    /// <summary>
    ///     Gets called when Controller broadcasts action.
    /// </summary>
    public class MediaSessionCallback : MediaSessionCompat.Callback
    {
        private readonly PlayerService playerService;

        public MediaSessionCallback(PlayerService parent)
        {
            playerService = parent;
        }

        /// <summary>
        /// Receives Play action.
        /// </summary>
        public override void OnPlay()
        {
            playerService.Play();
        }

        /// <summary>
        /// Receives Pause action.
        /// </summary>
        public override void OnPause()
        {
            playerService.Pause();
        }

        public override bool OnMediaButtonEvent(Intent mediaButtonEvent)
        {
            return base.OnMediaButtonEvent(mediaButtonEvent);
        }

        /// <summary>
        /// Receivess Skip to next action.
        /// </summary>
        public override void OnSkipToNext()
        {
            playerService.Next();
        }

        /// <summary>
        ///  Receives Skip to previous action.
        /// </summary>
        public override void OnSkipToPrevious()
        {
            playerService.Previous();
        }

        /// <summary>
        ///  Receives Stop action.
        /// </summary>
        public override void OnStop() // It has to receive stop action.
        {
            playerService.Stop();
        }

    }
}
