// Stand-in: android.app. Lifecycle calls come from StandIn.Components in Android's order.
using System;
using System.Collections.Generic;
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

        public Intent Intent { get; internal set; }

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

        public void RunOnUiThread(Action action)
        {
            StandIn.Os.Loop.Post(action);
        }

        internal void Create(Bundle bundle) { OnCreate(bundle); }
        internal void Start() { OnStart(); }
        internal void Resume() { OnResume(); }
        internal void Pause() { OnPause(); }
        internal void Stop() { OnStop(); }
        internal void Destroy() { OnDestroy(); }

        /// <summary>What the activity shows, for the device's screen.</summary>
        public virtual StandIn.IScreen Screen { get { return null; } }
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

        public void StartForeground(int id, Notification notification)
        {
            StandIn.Os.Notifications[id] = notification;
        }

        /// <summary>The notification stays unless removeNotification is true.</summary>
        public void StopForeground(bool removeNotification)
        {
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

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            StandIn.Os.Notifications[id] = notification;
        }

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
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}
