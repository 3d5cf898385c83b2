using System.Collections.Generic;
using Android.App;
using Android.Widget;

namespace com.renvetro.simplemusicplayer.Fragments
{
    /// <summary>
    /// The folder names MusicSearch shows, one row each; AddDirectoryContents replaces them all.
    /// </summary>
    public class FileListAdapter : ArrayAdapter<string>
    {
        public FileListAdapter(Activity context, string[] names)
            : base(context, Android.Resource.Layout.SimpleListItem1, new List<string>(names))
        {
        }

        public void AddDirectoryContents(IList<string> names)
        {
            Clear();
            AddAll(names);
            NotifyDataSetChanged();
        }
    }
}
