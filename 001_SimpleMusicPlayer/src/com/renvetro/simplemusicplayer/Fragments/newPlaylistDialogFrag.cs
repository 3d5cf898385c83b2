/*
 * Shows a dialog with a text box for a new playlist name. Pressing OK passes the typed text to
 * MainActivity.createNewPlaylist and dismisses the dialog. Any dismissal, including cancel, then
 * raises DialogClosed. The host activity must be a MainActivity for the cast to succeed.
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
    public class newPlaylistDialogFrag : Android.Support.V4.App.DialogFragment
    {

        public static newPlaylistDialogFrag NewInstance(Bundle bundle)
        {
            newPlaylistDialogFrag frag = new newPlaylistDialogFrag
            {
                Arguments = bundle
            };
            return frag;
        }

        public event EventHandler DialogClosed;

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            DialogClosed?.Invoke(this, null);
        }

        public override View OnCreateView
            (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(
                Resource.Layout.fragment_newPlaylist, container, false);

            var txtIDName = view.FindViewById<EditText>(Resource.Id.txtIDName);
            var btnOk = view.FindViewById<Button>(Resource.Id.btnOk);
            // The text is passed unchecked, so an empty or duplicate name reaches
            // createNewPlaylist as typed.
            btnOk.Click += (a, e) =>
            {
                MainActivity pActivity = (MainActivity)base.Activity;
                pActivity.createNewPlaylist(txtIDName.Text);
                this.Dismiss();
            };

            return view;
        }
    }
}
