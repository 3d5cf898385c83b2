// Stand-in device: the host's part. It starts an installed app's MainLauncher activity, prints the
// screen, and takes one command a line from standard input, printing the screen after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Media;

namespace StandIn.Device
{
    public static class Program
    {
        public const string ScreenEnd = "----";

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Device APP [STORAGE]   (APP: SimpleMusicPlayer.Droid or com.renvetro.simplemusicplayer)");
                return 2;
            }
            Os.Boot(args.Length > 1 ? args[1] : "device", Assembly.Load(args[0]));
            try
            {
                Components.Launch();
                Os.Loop.RunReady();
                PrintScreen();
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    Command(line.Trim());
                    Os.Loop.RunReady();
                    PrintScreen();
                }
                // Leaving the app sends it to the background, as the home button does.
                while (Os.TopActivity != null)
                {
                    // Finishing every activity goes further than Android's home button, which
                    // stops activities but leaves them unfinished in their task.
                    Os.TopActivity.Finish();
                }
                Os.Loop.RunReady();
            }
            catch (Exception exception)
            {
                Console.WriteLine("FATAL EXCEPTION: " + exception);
                return 1;
            }
            return 0;
        }

        private static void Command(string line)
        {
            string[] words = line.Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "tap":
                case "hold":
                    Input(words[0], rest, null);
                    break;
                case "type":
                case "seek":
                    int space = rest.LastIndexOf(' ');
                    if (words[0] == "type")
                    {
                        // The target is the first word, as ids and names have no spaces.
                        space = rest.IndexOf(' ');
                    }
                    if (space < 0)
                    {
                        Console.WriteLine(words[0] + " needs a view and a value");
                        return;
                    }
                    Input(words[0], rest.Substring(0, space), rest.Substring(space + 1));
                    break;
                case "back":
                    Os.TopActivity?.OnBackPressed();
                    break;
                case "wait":
                    Os.Loop.RunUntil(Os.Loop.Now + long.Parse(rest));
                    break;
                case "rotate":
                    Components.Recreate();
                    break;
                case "unplug":
                    Components.SendBroadcast(new Intent(AudioManager.ActionAudioBecomingNoisy));
                    break;
                case "focus":
                    Focus(rest);
                    break;
                case "key":
                    Key(rest);
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        private static void Input(string command, string target, string text)
        {
            Activity top = Os.TopActivity;
            if (top?.Screen != null && top.Screen.Input(command, target, text))
            {
                return;
            }
            if (command == "tap" && Notification(target))
            {
                return;
            }
            Console.WriteLine("nothing on the screen is named " + target);
        }

        private static bool Notification(string target)
        {
            foreach (var entry in Os.Notifications.ToList())
            {
                Notification notification = entry.Value;
                if (target == "Dismiss" && notification.DeleteIntent != null)
                {
                    Os.Notifications.Remove(entry.Key);
                    notification.DeleteIntent.Send();
                    return true;
                }
                var action = notification.Actions.FirstOrDefault(a => a.title == target);
                if (action.intent != null)
                {
                    action.intent.Send();
                    return true;
                }
                if (target == notification.Title && notification.ContentIntent != null)
                {
                    notification.ContentIntent.Send();
                    return true;
                }
            }
            return false;
        }

        private static readonly Dictionary<string, Android.Views.Keycode> keys = new Dictionary<string, Android.Views.Keycode>
        {
            { "play", Android.Views.Keycode.MediaPlay },
            { "pause", Android.Views.Keycode.MediaPause },
            { "playpause", Android.Views.Keycode.MediaPlayPause },
            { "next", Android.Views.Keycode.MediaNext },
            { "previous", Android.Views.Keycode.MediaPrevious },
            { "stop", Android.Views.Keycode.MediaStop },
            { "headsethook", Android.Views.Keycode.Headsethook },
        };

        private static void Key(string name)
        {
            if (!keys.TryGetValue(name, out Android.Views.Keycode code))
            {
                Console.WriteLine("key takes one of: " + string.Join(", ", keys.Keys));
                return;
            }
            Components.MediaButton(code);
        }

        private static void Focus(string change)
        {
            AudioFocus focus;
            switch (change)
            {
                case "loss": focus = AudioFocus.Loss; break;
                case "duck": focus = AudioFocus.LossTransientCanDuck; break;
                case "gain": focus = AudioFocus.Gain; break;
                default:
                    Console.WriteLine("focus takes loss, duck or gain");
                    return;
            }
            var holder = AudioManager.FocusHolder;
            if (holder != null)
            {
                Os.Loop.Post(() => holder.OnAudioFocusChange(focus));
            }
        }

        private static void PrintScreen()
        {
            var lines = new List<string>();
            Activity top = Os.TopActivity;
            if (top == null)
            {
                lines.Add("(home screen)");
            }
            else
            {
                top.Screen?.Print(lines);
            }
            foreach (Notification notification in Os.Notifications.Values)
            {
                var actions = notification.Actions.Select(a => a.title).ToList();
                if (notification.DeleteIntent != null)
                {
                    actions.Add("Dismiss");
                }
                lines.Add("Notification: " + string.Join(" | ", new[] { notification.Title, notification.Text, notification.SubText }.Where(t => t != null))
                    + " [" + string.Join(" | ", actions) + "]");
            }
            foreach (string sound in MediaPlayer.Sounding)
            {
                lines.Add("Sound: " + sound);
            }
            foreach (string message in Os.Messages)
            {
                lines.Add(message);
            }
            Os.Messages.Clear();
            lines.Add(ScreenEnd);
            Console.WriteLine(string.Join(Environment.NewLine, lines));
        }
    }
}
