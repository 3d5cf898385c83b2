// Stand-in: the device's OS side (main thread with its clock, storage, installed apps and the
// components they run). The Android API the programs call lives in the Android.* namespaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// The one main thread: work posted to it runs in order of due time on a clock that only moves
    /// when the device lets time pass. While an async void method of the app is still running
    /// (on a worker thread, say), the loop waits for what it posts before time moves on.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        private readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        private long seq;
        private int operations;

        public override void OperationStarted()
        {
            Interlocked.Increment(ref operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            lock (queue)
            {
                Monitor.PulseAll(queue);
            }
        }

        public long Now { get; private set; }

        public void Post(Action action, long delayMs = 0)
        {
            lock (queue)
            {
                queue.Add((Now + Math.Max(0, delayMs), seq++, action));
                Monitor.PulseAll(queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            d(state);
        }

        public bool Remove(Action action)
        {
            lock (queue)
            {
                return queue.RemoveAll(item => item.action == action) > 0;
            }
        }

        /// <summary>
        /// Runs what is due up to the given time, moving the clock to each item's due time.
        /// </summary>
        public void RunUntil(long time)
        {
            while (true)
            {
                (long due, long seq, Action action) next;
                lock (queue)
                {
                    var due = queue.Where(item => item.due <= time).OrderBy(item => item.due).ThenBy(item => item.seq).ToList();
                    if (due.Count == 0)
                    {
                        // Work still running elsewhere may post more; a minute is the most it gets.
                        if (Volatile.Read(ref operations) > 0 && Monitor.Wait(queue, 60000))
                        {
                            continue;
                        }
                        break;
                    }
                    next = due[0];
                    queue.Remove(next);
                }
                Now = Math.Max(Now, next.due);
                next.action();
            }
            Now = Math.Max(Now, time);
        }

        public void RunReady()
        {
            RunUntil(Now);
        }
    }

    /// <summary>
    /// One installed program: its assembly, package name, resources and private folder.
    /// </summary>
    public class App
    {
        public App(Assembly assembly)
        {
            Assembly = assembly;
            Package = assembly.GetName().Name;
            Folder = Path.Combine(Path.GetDirectoryName(assembly.Location), Package);
            ResourceClass = assembly.GetTypes().FirstOrDefault(type => type.Name == "Resource" && type.DeclaringType == null);
        }

        public Assembly Assembly { get; }
        public string Package { get; }
        /// <summary>The app's Resources/ and Assets/ as the build copied them.</summary>
        public string Folder { get; }
        public Type ResourceClass { get; }
        public string DataFolder { get { return Path.Combine(Os.Storage, "data", Package); } }

        /// <summary>
        /// The name of a resource id of the given kind (Layout, Id, String, ...), from Resource.
        /// </summary>
        public string ResourceName(string kind, int id)
        {
            var kindType = ResourceClass?.GetNestedType(kind);
            var field = kindType?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            if (field == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " of " + kind);
            }
            return field.Name;
        }

        public int ResourceId(string kind, string name)
        {
            var field = ResourceClass?.GetNestedType(kind)?.GetField(name);
            if (field == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException(kind + "." + name);
            }
            return (int)field.GetRawConstantValue();
        }

        /// <summary>A string of the app's Resources/values XML by its name.</summary>
        public string String(string name)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Folder, "Resources", "values"), "*.xml"))
            {
                var element = System.Xml.Linq.XDocument.Load(file).Root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (element != null)
                {
                    return element.Value;
                }
            }
            throw new Android.Content.Res.Resources.NotFoundException("String resource " + name);
        }

        public IEnumerable<Type> TypesWith<TAttribute>() where TAttribute : Attribute
        {
            return Assembly.GetTypes().Where(type => type.GetCustomAttributes<TAttribute>().Any());
        }
    }

    /// <summary>
    /// A dialog or menu open over the activity: a view (a dialog fragment's), menu items or
    /// buttons. Closing it runs Closed.
    /// </summary>
    public class Overlay
    {
        public string Title;
        public Android.Views.View View;
        public Android.Views.Menu Menu;
        public List<(string text, Action action)> Buttons = new List<(string, Action)>();
        public Action<Android.Views.IMenuItem> ItemSelected;
        public Action Closed;

        public void Close()
        {
            if (Os.Overlays.Remove(this))
            {
                Closed?.Invoke();
            }
        }
    }

    /// <summary>
    /// The device's OS state that the API stand-ins share.
    /// </summary>
    public static class Os
    {
        public static MainLoop Loop { get; private set; } = new MainLoop();
        public static string Storage { get; private set; }
        public static App App { get; private set; }
        public static Android.App.Application Application { get; private set; }

        public static string ExternalStorage { get { return Path.Combine(Storage, "external"); } }
        public static string SdCard { get { return Path.Combine(Storage, "sdcard"); } }

        /// <summary>Lines the screen shows once: toasts and the like.</summary>
        public static List<string> Messages { get; } = new List<string>();

        /// <summary>The notifications shown, by id.</summary>
        public static SortedDictionary<int, Android.App.Notification> Notifications { get; } = new SortedDictionary<int, Android.App.Notification>();

        public static List<Android.App.Activity> Activities { get; } = new List<Android.App.Activity>();
        public static List<Overlay> Overlays { get; } = new List<Overlay>();
        public static int MainThread { get; private set; }
        public static Dictionary<Type, Android.App.Service> Services { get; } = new Dictionary<Type, Android.App.Service>();
        public static List<(Android.Content.BroadcastReceiver receiver, Android.Content.IntentFilter filter)> Receivers { get; } =
            new List<(Android.Content.BroadcastReceiver, Android.Content.IntentFilter)>();

        /// <summary>
        /// Makes the storage and the app's private folder, and points the .NET Personal folder at
        /// the latter.
        /// </summary>
        public static void Boot(string storage, Assembly appAssembly)
        {
            Storage = Path.GetFullPath(storage);
            App = new App(appAssembly);
            foreach (string folder in new[] { "Music", "Download" })
            {
                Directory.CreateDirectory(Path.Combine(ExternalStorage, folder));
            }
            Directory.CreateDirectory(SdCard);
            // .NET's Personal folder is HOME/Documents.
            Directory.CreateDirectory(Path.Combine(App.DataFolder, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", App.DataFolder);
            SynchronizationContext.SetSynchronizationContext(Loop);
            MainThread = Environment.CurrentManagedThreadId;
            Application = new Android.App.Application();
        }

        public static Android.App.Activity TopActivity
        {
            get { return Activities.LastOrDefault(); }
        }
    }
}
