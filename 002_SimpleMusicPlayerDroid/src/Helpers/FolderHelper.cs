/*
 * Maps standard Android storage locations to FolderItem objects and is registered with the
 * Xamarin.Forms dependency service. Each getter builds a Java.IO.File and passes it through
 * ConvertFileToFolderItem, which returns null for a null file. The SD card path comes from the
 * app's external files directories, cut back to the volume root.
 */
using Android.OS;
using SimpleMusicPlayer.Droid.DataModels;
using SimpleMusicPlayer.DataModels;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(SimpleMusicPlayer.Droid.Helpers.FolderHelper))]

namespace SimpleMusicPlayer.Droid.Helpers
{
    public class FolderHelper : IFolderHelper
    {
        public IFolderItem GetMusicFolder()
        {
            Java.IO.File file = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryMusic);
            return ConvertFileToFolderItem(file);
        }

        public IFolderItem GetTopFolder()
        {
            Java.IO.File file = Environment.ExternalStorageDirectory;
            return ConvertFileToFolderItem(file);
        }

        /// <summary>
        /// Returns null when no secondary volume is found.
        /// </summary>
        public IFolderItem GetSDFolder()
        {
            string path = GetExternalSdCardPathEx();
            if (path != string.Empty)
            {
                Java.IO.File file = new Java.IO.File(path);
                return ConvertFileToFolderItem(file);
            }
            return null;
        }

        public IFolderItem GetDownloadFolder()
        {
            Java.IO.File file = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads);
            return ConvertFileToFolderItem(file);
        }

        /// <summary>
        /// Null or empty paths give null; other paths are wrapped whether or not they exist.
        /// </summary>
        public IFolderItem GetFolderItem(string path)
        {
            if (path != null && path != string.Empty)
            {
                Java.IO.File file = new Java.IO.File(path);
                return ConvertFileToFolderItem(file);
            }
            return null;
        }

        private IFolderItem ConvertFileToFolderItem(Java.IO.File file)
        {
            if (file != null)
            {
                return new FolderItem(file);
            }
            return null;
        }

        /// <summary>
        /// Returns the SD card root, or an empty string when there is none.
        /// </summary>
        private string GetExternalSdCardPathEx()
        {
            var externalFilesDirs = Android.App.Application.Context.GetExternalFilesDirs(null);

            if (externalFilesDirs.Any())
            {
                // An entry is null when its volume is unavailable, and then there is no SD card.
                string path = externalFilesDirs.ElementAtOrDefault(1)?.AbsolutePath ?? string.Empty;
                if (path != string.Empty)
                {
                    // Cuts the path before "/Android"; "/storage/ABCD/Android/data/x/files" finds
                    // "Android" at 14 and keeps "/storage/ABCD".
                    path = path.Substring(0, path.IndexOf("Android") - 1);
                    return path;
                }
            }

            return string.Empty;
        }
    }
}
