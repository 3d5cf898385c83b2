using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SimpleMusicPlayer.Tests
{
    /// <summary>
    /// Starts a program on the stand-in device with the README's command, types the commands and
    /// gives back the screens it printed: the start screen first, then one a command.
    /// </summary>
    public static class Phone
    {
        public const string Forms = "SimpleMusicPlayer.Droid";
        public const string Native = "com.renvetro.simplemusicplayer";

        // Each test run keeps its storages in a folder named after its process; a later run
        // deletes the folders of runs that have ended.
        private static readonly string root = Path.Combine(Path.GetTempPath(), "smp-tests");

        static Phone()
        {
            Directory.CreateDirectory(root);
            foreach (string folder in Directory.GetDirectories(root))
            {
                if (int.TryParse(Path.GetFileName(folder), out int id) && !Process.GetProcesses().Any(p => p.Id == id))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        public static string NewStorage()
        {
            string storage = Path.Combine(root, Environment.ProcessId.ToString(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(storage, "external", "Music"));
            return storage;
        }

        public static List<string> Run(string app, string storage, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Device.dll"));
            start.ArgumentList.Add(app);
            start.ArgumentList.Add(storage);
            using (var device = Process.Start(start))
            {
                var output = device.StandardOutput.ReadToEndAsync();
                var log = device.StandardError.ReadToEndAsync();
                foreach (string command in commands)
                {
                    device.StandardInput.WriteLine(command);
                }
                device.StandardInput.Close();
                if (!device.WaitForExit(120000))
                {
                    device.Kill();
                    throw new TimeoutException("the device did not finish: " + output.Result);
                }
                if (device.ExitCode != 0)
                {
                    throw new Exception("the device stopped with " + device.ExitCode + ":\n" + output.Result + log.Result);
                }
                return output.Result.Split("----" + Environment.NewLine).Where(s => s.Length > 0).ToList();
            }
        }

        public static string Last(string app, string storage, params string[] commands)
        {
            return Run(app, storage, commands).Last();
        }

        public static string FormsData(string storage, string file)
        {
            return Path.Combine(storage, "data", Forms, file);
        }
    }

    /// <summary>
    /// Small MP3 files: silent MPEG frames of the given length, with the tags that are given.
    /// </summary>
    public static class Songs
    {
        public static string Write(string path, string title, string artist, string album = null, double seconds = 3)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // MPEG-1 layer III, 32 kbit/s, 32 kHz, mono: 144 bytes and 36 ms a frame.
            byte[] frame = new byte[144];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x18; frame[3] = 0xC0;
            using (var file = File.Create(path))
            {
                for (int i = 0; i <= seconds / 0.036 + 1; i++)
                {
                    file.Write(frame, 0, frame.Length);
                }
            }
            using (var tagged = TagLib.File.Create(path))
            {
                tagged.Tag.Title = title;
                tagged.Tag.Performers = artist == null ? new string[0] : new[] { artist };
                tagged.Tag.Album = album;
                tagged.Save();
            }
            return path;
        }
    }
}
