// Stand-in: android.os, android.util and android.runtime as the programs call them.
using System;
using System.IO;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts to the main thread, at once or after a delay on the device's clock.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            StandIn.Os.Loop.Post(action, delayMillis);
            return true;
        }

        public void RemoveCallbacks(Action action)
        {
            StandIn.Os.Loop.Remove(action);
        }
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        O = 26,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device runs Android 8.0.</summary>
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.O; } }
        }
    }

    /// <summary>
    /// External storage is the device's storage folder "external".
    /// </summary>
    public static class Environment
    {
        public const string DirectoryMusic = "Music";
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(StandIn.Os.ExternalStorage); }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(StandIn.Os.ExternalStorage, type));
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    /// <summary>
    /// Wake locks are counted, as Android's are by default; a release without a hold throws.
    /// </summary>
    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock();
        }

        public class WakeLock : Java.Lang.Object
        {
            private int count;

            public void Acquire()
            {
                count++;
            }

            public void Release()
            {
                if (count == 0)
                {
                    throw new Java.Lang.RuntimeException("WakeLock under-locked");
                }
                count--;
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>Log lines go to standard error, as logcat is apart from the screen.</summary>
    public static class Log
    {
        public static int Info(string tag, string message)
        {
            return Write("I", tag, message);
        }

        public static int Debug(string tag, string message)
        {
            return Write("D", tag, message);
        }

        private static int Write(string level, string tag, string message)
        {
            Console.Error.WriteLine(level + "/" + tag + ": " + message);
            return 0;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Keeps members from the linker; the stand-in has no linker.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
