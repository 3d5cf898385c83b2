// Stand-in: the part of the OS that starts activities, services and receivers, in Android's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace StandIn
{
    /// <summary>
    /// What an activity shows on the device's screen and the input it takes.
    /// </summary>
    public interface IScreen
    {
        void Print(List<string> lines);
        /// <summary>Acts on the view that the target names; false when there is none.</summary>
        bool Input(string command, string target, string text);
    }

    public static class Components
    {
        private static int startId;

        /// <summary>Services that an activity is bound to; stopping does not end them.</summary>
        public static HashSet<Type> Bound { get; } = new HashSet<Type>();

        public static Activity Launch()
        {
            Type main = Os.App.Assembly.GetTypes()
                .First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Open(main, new Intent());
        }

        private static Activity Open(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Os.TopActivity?.Pause();
            Os.Activities.Add(activity);
            activity.Create(null);
            activity.Start();
            activity.Resume();
            return activity;
        }

        /// <summary>
        /// A running activity of the type is brought back with the ones above it closed, as
        /// SingleTop and ClearTask ask.
        /// </summary>
        public static void StartActivity(Intent intent)
        {
            Os.Loop.Post(() =>
            {
                var running = Os.Activities.FirstOrDefault(a => a.GetType() == intent.Component);
                if (running == null)
                {
                    Open(intent.Component, intent);
                    return;
                }
                while (Os.TopActivity != running)
                {
                    Finish(Os.TopActivity);
                }
            });
        }

        public static void Finish(Activity activity)
        {
            if (activity.finished)
            {
                return;
            }
            activity.finished = true;
            bool top = activity == Os.TopActivity;
            if (top)
            {
                activity.Pause();
            }
            activity.Stop();
            activity.Destroy();
            Os.Activities.Remove(activity);
            if (top)
            {
                Os.TopActivity?.Resume();
            }
        }

        /// <summary>
        /// A configuration change: an activity that handles orientation itself is told, any other
        /// is made again.
        /// </summary>
        public static void Recreate()
        {
            Activity old = Os.TopActivity;
            var handled = old.GetType().GetCustomAttribute<ActivityAttribute>()?.ConfigurationChanges ?? 0;
            if (handled.HasFlag(Android.Content.PM.ConfigChanges.Orientation))
            {
                old.OnConfigurationChanged(new Android.Content.Res.Configuration());
                return;
            }
            Type type = old.GetType();
            Intent intent = old.Intent;
            Finish(old);
            Open(type, intent);
        }

        private static Type ResolveService(Intent intent)
        {
            if (intent.Component != null)
            {
                return intent.Component;
            }
            return Os.App.TypesWith<IntentFilterAttribute>()
                .FirstOrDefault(type => typeof(Service).IsAssignableFrom(type)
                    && type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
        }

        public static ComponentName StartService(Intent intent)
        {
            Type type = ResolveService(intent);
            if (type == null)
            {
                return null;
            }
            Os.Loop.Post(() =>
            {
                Service service = Running(type, true);
                service.OnStartCommand(intent, 0, ++startId);
            });
            return new ComponentName(Os.Application, type);
        }

        public static Service Running(Type type, bool create)
        {
            if (!Os.Services.TryGetValue(type, out Service service) && create)
            {
                service = (Service)Activator.CreateInstance(type);
                Os.Services[type] = service;
                service.OnCreate();
            }
            return service;
        }

        public static bool StopService(Intent intent)
        {
            Type type = ResolveService(intent);
            return type != null && StopService(type);
        }

        public static bool StopService(Type type)
        {
            if (!Os.Services.ContainsKey(type) || Bound.Contains(type))
            {
                return false;
            }
            Os.Loop.Post(() =>
            {
                if (Os.Services.TryGetValue(type, out Service service))
                {
                    Os.Services.Remove(type);
                    service.OnDestroy();
                }
            });
            return true;
        }

        /// <summary>
        /// To the receivers that the app registered, and those its manifest declares, whose filter
        /// takes the action.
        /// </summary>
        public static void SendBroadcast(Intent intent)
        {
            foreach (var (receiver, filter) in Os.Receivers.ToList())
            {
                if (filter.Matches(intent))
                {
                    Os.Loop.Post(() => receiver.OnReceive(Os.Application, intent));
                }
            }
            foreach (Type type in Os.App.TypesWith<BroadcastReceiverAttribute>())
            {
                if (type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    Os.Loop.Post(() => receiver.OnReceive(Os.Application, intent));
                }
            }
        }

        /// <summary>
        /// A media button, down then up: to the active media session, and to the app's
        /// media-button receivers.
        /// </summary>
        public static void MediaButton(Android.Views.Keycode code)
        {
            foreach (var action in new[] { Android.Views.KeyEventActions.Down, Android.Views.KeyEventActions.Up })
            {
                var intent = new Intent(Intent.ActionMediaButton);
                intent.PutExtra(Intent.ExtraKeyEvent, new Android.Views.KeyEvent(action, code));
                var session = Android.Support.V4.Media.Session.MediaSessionCompat.ActiveSession;
                if (session?.SessionCallback != null)
                {
                    Os.Loop.Post(() => session.SessionCallback.OnMediaButtonEvent(intent));
                }
                SendBroadcast(intent);
            }
        }
    }
}
