// Stand-in: android.content. Intents reach services and receivers through StandIn.Components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        private static readonly Dictionary<string, object> systemServices = new Dictionary<string, object>();

        public virtual Res.Resources Resources { get { return Res.Resources.Instance; } }

        public object GetSystemService(string name)
        {
            if (!systemServices.TryGetValue(name, out object service))
            {
                switch (name)
                {
                    case AudioService: service = new Media.AudioManager(); break;
                    case NotificationService: service = new App.NotificationManager(); break;
                    case PowerService: service = new OS.PowerManager(); break;
                }
                systemServices[name] = service;
            }
            return service;
        }

        public ComponentName StartService(Intent service)
        {
            return StandIn.Components.StartService(service);
        }

        public bool StopService(Intent service)
        {
            return StandIn.Components.StopService(service);
        }

        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        /// <summary>The service is made if it is not running; the connection comes after.</summary>
        public bool BindService(Intent service, IServiceConnection connection, Bind flags)
        {
            // Flags are ignored and a service that is not running is always made, whereas Android
            // makes it only with AutoCreate; OnBind also runs on each bind, where Android calls it
            // once per intent and reuses the binder.
            Type type = service.Component;
            App.Service running = StandIn.Components.Running(type, true);
            StandIn.Components.Bound.Add(type);
            OS.IBinder binder = running.OnBind(service);
            StandIn.Os.Loop.Post(() => connection.OnServiceConnected(new ComponentName(this, type), binder));
            return true;
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            StandIn.Os.Receivers.Add((receiver, filter));
            // This stub always returns null, while Android returns the last sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (StandIn.Os.Receivers.RemoveAll(entry => entry.receiver == receiver) == 0)
            {
                throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>
        /// The app's folder on each volume, the external storage then the SD card, made as
        /// Android makes them.
        /// </summary>
        public Java.IO.File[] GetExternalFilesDirs(string type)
        {
            // This stub always lists both volumes, while Android gives null for a volume that is
            // not available.
            return new[] { StandIn.Os.ExternalStorage, StandIn.Os.SdCard }
                .Select(volume => Directory.CreateDirectory(Path.Combine(volume, "Android", "data", StandIn.Os.App.Package, "files")))
                .Select(folder => new Java.IO.File(folder.FullName))
                .ToArray();
        }
    }

    public class ContextWrapper : Context
    {
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public interface IDialogInterface
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, string className)
        {
        }

        public ComponentName(Context context, Type type) : this(context, type.FullName)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
        public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        /// <summary>The explicit component, or null for an implicit intent.</summary>
        public Type Component { get; }
        public string Action { get; set; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            Extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            Extras.TryGetValue(name, out object value);
            return value as Java.Lang.Object;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public bool Matches(Intent intent)
        {
            // Only the action is compared, while Android's filter also checks categories and data.
            return actions.Contains(intent.Action);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources as the build copied them: values/*.xml by Resource's names.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static Resources Instance { get; } = new Resources();

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public string GetString(int id)
        {
            return StandIn.Os.App.String(StandIn.Os.App.ResourceName("String", id));
        }
    }

    public class Configuration : Java.Lang.Object
    {
    }

    /// <summary>The app's Assets/ as the build copied them.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(StandIn.Os.App.Folder, "Assets", fileName));
        }
    }
}
