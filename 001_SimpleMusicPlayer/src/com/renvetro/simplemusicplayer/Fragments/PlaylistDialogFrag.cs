/*
 * Shows a dialog listing playlist names taken from the hosting MainActivity. Tapping a name stores
 * it in the activity's mlSelectedPlaylist and closes the dialog. Every dismissal, whether by
 * selection or cancel, raises DialogClosed so the host can read the choice. The host must be a
 * MainActivity, because both the name lookup and the selection cast Activity to it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace com.renvetro.simplemusicplayer.Fragments
{
    public class PlaylistDialogFrag : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Kept as a field so the click handler maps e.Position back to the same array the adapter
        /// displays.
        /// </summary>
        string[] items;
        public static PlaylistDialogFrag NewInstance(Bundle bundle)
        {
            PlaylistDialogFrag frag = new PlaylistDialogFrag
            {
                Arguments = bundle
            };
            return frag;
        }

        public event EventHandler DialogClosed;

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Raised after the base dismissal, with null event arguments.
            DialogClosed?.Invoke(this, null);
        }

        public override View OnCreateView
            (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(
                Resource.Layout.fragment_playlist, container, false);

            var lvPlaylistNames = view.FindViewById<ListView>(Resource.Id.lvPlaylistNames);
            items = ((MainActivity)base.Activity).getPlaylistNames();

            var adapter = new ArrayAdapter<string>(base.Activity,
                Android.Resource.Layout.SimpleListItem1, items);
            lvPlaylistNames.Adapter = adapter;

            // The selection is stored before Dismiss, so it is already set when the dialog closes
            // and DialogClosed fires.
            lvPlaylistNames.ItemClick += (sender, e) =>
            {
                ((MainActivity)base.Activity).mlSelectedPlaylist = items[e.Position];
                this.Dismiss();
            };
            return view;
        }
    }
}
