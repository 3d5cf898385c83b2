// Stand-in: the support library's notification and media-session classes.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android
{
    /// <summary>Android's own resource ids.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int List = 0x0102000a;
            public const int Text1 = 0x01020014;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
        }

        public static class Drawable
        {
            public const int IcMediaNext = 0x01080021;
            public const int IcMediaPause = 0x01080023;
            public const int IcMediaPlay = 0x01080024;
            public const int IcMediaPrevious = 0x01080025;
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public const int VisibilityPublic = 1;

        public class Style
        {
        }

        public class Action : Java.Lang.Object
        {
            internal string title;
            internal PendingIntent intent;

            public class Builder
            {
                private readonly Action action = new Action();

                public Builder(int icon, string title, PendingIntent intent)
                {
                    action.title = title;
                    action.intent = intent;
                }

                public Action Build()
                {
                    return action;
                }
            }
        }

        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSubText(string text) { notification.SubText = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { notification.DeleteIntent = intent; return this; }
            /// <summary>
            /// Visibility, small icon and style are dropped in this stub, while the support library
            /// keeps each on the notification it builds.
            /// </summary>
            public Builder SetVisibility(int visibility) { return this; }
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetStyle(Style style) { return this; }

            public Builder AddAction(Action action)
            {
                notification.Actions.Add((action.title, action.intent));
                return this;
            }

            /// <summary>
            /// Every Build call returns the same notification object, so setters called afterwards
            /// still change it, while the support library makes a new Notification on each call.
            /// </summary>
            public Notification Build()
            {
                return notification;
            }
        }
    }
}

namespace Android.Support.V4.Media.App
{
    public class NotificationCompat
    {
        public class MediaStyle : V4.App.NotificationCompat.Style
        {
            /// <summary>
            /// These setters ignore their arguments in this stub, unlike the support library, which
            /// stores them for the media-style layout.
            /// </summary>
            public MediaStyle SetMediaSession(Session.MediaSessionCompat.Token token) { return this; }
            public MediaStyle SetShowActionsInCompactView(int[] actions) { return this; }
            public MediaStyle SetShowCancelButton(bool show) { return this; }
            public MediaStyle SetCancelButtonIntent(PendingIntent intent) { return this; }
        }
    }
}

namespace Android.Support.V4.Media
{
    public class MediaMetadataCompat : Java.Lang.Object
    {
        public const string MetadataKeyTitle = "android.media.metadata.TITLE";
        public const string MetadataKeyArtist = "android.media.metadata.ARTIST";

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetString(string key)
        {
            values.TryGetValue(key, out string value);
            return value;
        }

        public class Builder
        {
            private readonly MediaMetadataCompat metadata = new MediaMetadataCompat();

            public Builder PutString(string key, string value)
            {
                metadata.values[key] = value;
                return this;
            }

            public MediaMetadataCompat Build()
            {
                return metadata;
            }
        }
    }
}

namespace Android.Support.V4.Media.Session
{
    public class PlaybackStateCompat : Java.Lang.Object
    {
        public const int StateNone = 0;
        public const int StateStopped = 1;
        public const int StatePaused = 2;
        public const int StatePlaying = 3;
        public const int StateBuffering = 6;
        public const int StateSkippingToPrevious = 9;
        public const int StateSkippingToNext = 10;

        public const long ActionStop = 1;
        public const long ActionPause = 2;
        public const long ActionPlay = 4;
        public const long ActionSkipToPrevious = 16;
        public const long ActionSkipToNext = 32;
        public const long ActionPlayPause = 512;

        public int State { get; private set; }
        public long Position { get; private set; }
        public long Actions { get; private set; }

        public class Builder
        {
            private readonly PlaybackStateCompat state = new PlaybackStateCompat();

            /// <summary>
            /// The playback speed is dropped here, while the support library keeps it on the state
            /// it builds.
            /// </summary>
            public Builder SetState(int state, long position, float playbackSpeed)
            {
                this.state.State = state;
                this.state.Position = position;
                return this;
            }

            public Builder SetActions(long actions)
            {
                state.Actions = actions;
                return this;
            }

            public PlaybackStateCompat Build()
            {
                return state;
            }
        }
    }

    /// <summary>
    /// The active session is the one media buttons reach first.
    /// </summary>
    public class MediaSessionCompat : Java.Lang.Object
    {
        public const int FlagHandlesMediaButtons = 1;
        public const int FlagHandlesTransportControls = 2;

        public static MediaSessionCompat ActiveSession { get; private set; }

        private bool active;
        private PlaybackStateCompat state;
        private MediaMetadataCompat metadata;

        public MediaSessionCompat(Context context, string tag, ComponentName mediaButtonReceiver, PendingIntent mediaButtonIntent)
        {
            Controller = new MediaControllerCompat(this);
        }

        public Callback SessionCallback { get; private set; }
        public MediaControllerCompat Controller { get; }
        public Token SessionToken { get; } = new Token();

        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                if (value)
                {
                    ActiveSession = this;
                }
                else if (ActiveSession == this)
                {
                    ActiveSession = null;
                }
            }
        }

        public void SetCallback(Callback callback)
        {
            SessionCallback = callback;
            callback.session = this;
        }
        public void SetFlags(int flags) { }

        /// <summary>The session takes no more media buttons and calls no callback.</summary>
        public void Release()
        {
            Active = false;
            SessionCallback = null;
        }
        public void SetPlaybackState(PlaybackStateCompat state) { this.state = state; }
        public void SetMetadata(MediaMetadataCompat metadata) { this.metadata = metadata; }

        public class Token : Java.Lang.Object
        {
        }

        /// <summary>
        /// The base OnMediaButtonEvent turns the key of the intent into the transport calls.
        /// </summary>
        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnPlay() { }
            public virtual void OnPause() { }
            public virtual void OnSkipToNext() { }
            public virtual void OnSkipToPrevious() { }
            public virtual void OnStop() { }

            internal MediaSessionCompat session;

            /// <summary>As the support library does: a key down becomes the transport call.</summary>
            public virtual bool OnMediaButtonEvent(Intent mediaButtonEvent)
            {
                var key = mediaButtonEvent.GetParcelableExtra(Intent.ExtraKeyEvent) as Views.KeyEvent;
                if (key == null || key.Action != Views.KeyEventActions.Down)
                {
                    return false;
                }
                switch (key.KeyCode)
                {
                    case Views.Keycode.MediaPlay: OnPlay(); break;
                    case Views.Keycode.MediaPause: OnPause(); break;
                    case Views.Keycode.MediaNext: OnSkipToNext(); break;
                    case Views.Keycode.MediaPrevious: OnSkipToPrevious(); break;
                    case Views.Keycode.MediaStop: OnStop(); break;
                    case Views.Keycode.MediaPlayPause:
                    case Views.Keycode.Headsethook:
                        if (session.state?.State == PlaybackStateCompat.StatePlaying)
                        {
                            OnPause();
                        }
                        else
                        {
                            OnPlay();
                        }
                        break;
                    default:
                        return false;
                }
                return true;
            }
        }

        internal PlaybackStateCompat State { get { return state; } }
        internal MediaMetadataCompat Metadata { get { return metadata; } }
    }

    public class MediaControllerCompat : Java.Lang.Object
    {
        private readonly MediaSessionCompat session;

        internal MediaControllerCompat(MediaSessionCompat session)
        {
            this.session = session;
        }

        public PlaybackStateCompat PlaybackState { get { return session.State; } }
        public MediaMetadataCompat Metadata { get { return session.Metadata; } }
    }

    /// <summary>
    /// The support library's receiver that hands media buttons to the session.
    /// </summary>
    public class MediaButtonReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Does nothing in this stub, while the support library's receiver passes the media button
        /// on to the app's media button or media browser service.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
        }

        /// <summary>
        /// Does nothing in this stub, so no callback is reached, while the support library hands
        /// the key event to the session's controller, which ends in the callback's
        /// OnMediaButtonEvent.
        /// </summary>
        public static void HandleIntent(MediaSessionCompat session, Intent intent)
        {
        }

        /// <summary>
        /// The action argument is ignored and the intent carries no key event or receiver
        /// component, unlike the support library, which adds both.
        /// </summary>
        public static PendingIntent BuildMediaButtonPendingIntent(Context context, long action)
        {
            return PendingIntent.GetBroadcast(context, 0, new Intent(Intent.ActionMediaButton), 0);
        }
    }
}

namespace Android.Gms.Ads
{
    /// <summary>Shows a blank placeholder of its size; no ad is fetched.</summary>
    public class AdView : Views.View
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdRequest Request { get; private set; }

        public void LoadAd(AdRequest request)
        {
            Request = request;
        }
    }

    public class AdSize : Java.Lang.Object
    {
        private AdSize(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static readonly AdSize Banner = new AdSize("BANNER");
        public static readonly AdSize LargeBanner = new AdSize("LARGE_BANNER");
        public static readonly AdSize MediumRectangle = new AdSize("MEDIUM_RECTANGLE");
        public static readonly AdSize FullBanner = new AdSize("FULL_BANNER");
        public static readonly AdSize Leaderboard = new AdSize("LEADERBOARD");
        public static readonly AdSize SmartBanner = new AdSize("SMART_BANNER");
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
