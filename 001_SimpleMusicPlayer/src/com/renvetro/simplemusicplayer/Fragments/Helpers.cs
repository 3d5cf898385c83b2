using System.IO;

namespace com.renvetro.simplemusicplayer.Fragments
{
    /// <summary>
    /// Tests on the entries MusicSearch lists.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Hidden entries, by attribute or by a name starting with '.', are not shown.
        /// </summary>
        public static bool IsVisible(FileSystemInfo item)
        {
            return (item.Attributes & FileAttributes.Hidden) == 0 && !item.Name.StartsWith(".");
        }

        public static bool IsDirectory(FileSystemInfo item)
        {
            return (item.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }
    }
}
