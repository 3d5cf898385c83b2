// Stand-in: android.app. Lifecycle calls come from StandIn.Components in Android's order.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public static Context Context { get { return StandIn.Os.Application; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Activity : ContextWrapper
    {
        internal bool finished;
        internal bool resumed;
        internal readonly List<Action> afterResume = new List<Action>();
        private StandIn.IScreen screen;

        public Intent Intent { get; internal set; }
        public Views.Window Window { get; } = new Views.Window();
        public Views.View ContentView { get; private set; }
        public Views.LayoutInflater LayoutInflater { get { return new Views.LayoutInflater(this); } }

        public void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.Inflate(layoutResID, null);
        }

        public T FindViewById<T>(int id) where T : Views.View
        {
            return ContentView?.FindViewById<T>(id);
        }

        public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            StandIn.Components.Finish(this);
        }

        /// <summary>On the main thread the action runs at once, else it is posted to it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (System.Environment.CurrentManagedThreadId == StandIn.Os.MainThread)
            {
                action();
            }
            else
            {
                StandIn.Os.Loop.Post(action);
            }
        }

        internal void Create(Bundle bundle) { OnCreate(bundle); }
        internal void Start() { OnStart(); }

        /// <summary>After OnResume the first layout pass runs what waited for it.</summary>
        internal void Resume()
        {
            OnResume();
            resumed = true;
            foreach (Action action in afterResume.ToList())
            {
                afterResume.Remove(action);
                action();
            }
        }

        internal void Pause() { resumed = false; OnPause(); }
        internal void Stop() { OnStop(); }
        internal void Destroy() { OnDestroy(); }

        /// <summary>What the activity shows, for the device's screen.</summary>
        public virtual StandIn.IScreen Screen { get { return screen ?? (screen = new StandIn.NativeScreen(this)); } }

        /// <summary>Runs now once the activity is resumed, else after it resumes.</summary>
        internal void WhenResumed(Action action)
        {
            if (resumed)
            {
                action();
            }
            else
            {
                afterResume.Add(action);
            }
        }
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public void StopSelf()
        {
            StandIn.Components.StopService(GetType());
        }

        private int foregroundId;

        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            StandIn.Os.Notifications[id] = notification;
        }

        /// <summary>The notification stays unless removeNotification is true.</summary>
        public void StopForeground(bool removeNotification)
        {
            if (removeNotification)
            {
                StandIn.Os.Notifications.Remove(foregroundId);
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string SubText { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public PendingIntent DeleteIntent { get; internal set; }
        public List<(string title, PendingIntent intent)> Actions { get; } = new List<(string, PendingIntent)>();
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    /// <summary>A dialog with a title and buttons; a tap on one runs its handler and closes it.</summary>
    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        public class Builder
        {
            private readonly StandIn.Overlay overlay = new StandIn.Overlay();

            /// <summary>
            /// The context is ignored in this stub, while Android's builder uses it for the
            /// dialog's theme and window.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                overlay.Title = title;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return Button(text, handler);
            }

            /// <summary>
            /// This stub appends both button kinds in call order, so setting one twice adds a
            /// second button, while Android keeps one button per kind in its own place and a later
            /// call replaces it.
            /// </summary>
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return Button(text, handler);
            }

            private Builder Button(string text, EventHandler<DialogClickEventArgs> handler)
            {
                var dialog = new AlertDialog();
                overlay.Buttons.Add((text, () => handler(dialog, new DialogClickEventArgs())));
                return this;
            }

            public AlertDialog Show()
            {
                StandIn.Os.Overlays.Add(overlay);
                // The dialog returned is a new object, tied neither to the overlay nor to the
                // dialogs the handlers receive, unlike Android, where Show returns the dialog it
                // shows and the handlers get that same dialog.
                return new AlertDialog();
            }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Cancel(int id)
        {
            StandIn.Os.Notifications.Remove(id);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
    }

    /// <summary>
    /// An intent kept for later: Send starts the service or activity, or broadcasts it.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        private readonly Intent intent;
        private readonly Action<Intent> send;

        private PendingIntent(Intent intent, Action<Intent> send)
        {
            this.intent = intent;
            this.send = send;
        }

        /// <summary>
        /// The request code and flags are ignored and each call makes a new PendingIntent, unlike
        /// Android, where an equal intent with the same request code gives back the existing one
        /// and UpdateCurrent replaces its extras.
        /// </summary>
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, i => context.StartService(i));
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, StandIn.Components.StartActivity);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, StandIn.Components.SendBroadcast);
        }

        public void Send()
        {
            send(intent);
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
    }

    public enum Permission
    {
        Granted = 0,
        Denied = -1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}
