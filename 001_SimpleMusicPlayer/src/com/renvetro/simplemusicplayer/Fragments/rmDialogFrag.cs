/*
 * Shows a two-choice dialog that records the user's choice in the host MainActivity's npRemoveType
 * and then closes. Because the value is written before Dismiss, subscribers to DialogClosed, which
 * OnDismiss raises, can read it there.
 */
using System;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Media;
using Android.Content.PM;
using Plugin.Permissions;

namespace com.renvetro.simplemusicplayer.Fragments
{
    public class rmDialogFrag : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Storing the bundle as Arguments lets the fragment manager hand it back when it recreates
        /// the fragment.
        /// </summary>
        public static rmDialogFrag NewInstance(Bundle bundle)
        {
            rmDialogFrag frag = new rmDialogFrag();
            frag.Arguments = bundle;
            return frag;
        }

        public event EventHandler DialogClosed;
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // The event also fires when the dialog is dismissed without either choice, and
            // npRemoveType then keeps its earlier value.
            DialogClosed?.Invoke(this, null);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.fragment_removeDialog, container, false);
            // The cast throws InvalidCastException if the dialog is hosted by any activity other
            // than MainActivity.
            rootView.FindViewById<TextView>(Resource.Id.npRemoveDialogCurr).Click += (a, e) =>
            {
                ((MainActivity)Activity).npRemoveType = 0;
                Dismiss();
            };

            rootView.FindViewById<TextView>(Resource.Id.npRemoveDialogAll).Click += (a, e) =>
            {
                ((MainActivity)Activity).npRemoveType = 1;
                Dismiss();
            };

            return rootView;
        }
    }
}
