/*
 * Feeds a ListView from a fixed array of rows, each marked as a group title, a song with its
 * artist, or a sub-group header. GetView picks a layout for each row type, keeps the row's child
 * views in a ViewHolder stored on the row's Tag, and reuses a recycled row only when its holder
 * matches the type needed. Song rows carry an options image whose Tag holds the song title and
 * whose clicks go to the MusicLibrary fragment passed in, so that fragment acts as the click
 * listener.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Java.Lang;

using myApp = Android.App.Application;
using static System.IO.File;

namespace com.renvetro.simplemusicplayer.Fragments
{
    /// <summary>
    /// One list row, where type holds one of the CustomAdapter TYPE_ constants and decides which
    /// layout the row gets.
    /// </summary>
    public class ListViewItem
    {
        public string songTitle { get; set; }
        public string artistName { get; set; }
        public int type { get; set; }

        /// <summary>
        /// Leaves artistName unset (null), so a song row shows no artist unless it is assigned
        /// later.
        /// </summary>
        public ListViewItem(string text, int type)
        {
            this.songTitle = text;
            this.type = type;
        }
    }

    /// <summary>
    /// Cached child views of one row, kept in the row's Tag; text2 and Options are set only for
    /// song rows, which is how GetView tells a song row apart from the others.
    /// </summary>
    public class ViewHolder : Java.Lang.Object
    {
        //Your adapter views to re-use
        public TextView text { get; set; }
        public TextView text2 { get; set; }
        public ImageView Options;
    }

    public class CustomAdapter : BaseAdapter
    {
        public static int TYPE_SONG_GROUP_TITLE = 0;
        public static int TYPE_SONG_TITLE = 1;
        public static int TYPE_SUB_GROUP = 2;

        ListViewItem[] objects;
        Activity myActivity;
        MusicLibrary myFragment;

        public CustomAdapter(MusicLibrary mlFrag, Activity act, ListViewItem[] items)
        {
            this.myActivity = act;
            this.objects = items;
            this.myFragment = mlFrag;
        }

        public override int Count
        {
            get
            {
                return objects.Length;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns the title rather than the ListViewItem, and this is the value put on the
            // options image's Tag.
            return objects[position].songTitle;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int GetItemViewType(int position)
        {
            return objects[position].type;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ListViewItem objectToParse = objects[position];
            ViewHolder holder = null;
            var type = GetItemViewType(position);
            bool canReuseView = false;
            TextView textview = null;
            TextView textview2 = null;
            View option_view = null;

            holder = new ViewHolder();

            if (convertView != null)
            {
                //A recycled view is only reused when it was inflated for the same kind of row.
                if (type == TYPE_SONG_GROUP_TITLE && ((ViewHolder)convertView.Tag).text.Id == Resource.Id.music_group_name)
                {
                    canReuseView = true;
                }
                else if (type == TYPE_SONG_TITLE && ((ViewHolder)convertView.Tag).text2 != null)
                {
                    canReuseView = true;
                }
            }

            // Sub-group headers never set canReuseView, so they are inflated anew on every call,
            // as is any row whose recycled view was built for the other kind.
            if (!canReuseView)
            {
                if (type == TYPE_SONG_GROUP_TITLE)
                {
                    convertView = myActivity.LayoutInflater.Inflate(Resource.Layout.music_lib_group_lv, parent, false);
                    textview = convertView.FindViewById<TextView>(Resource.Id.music_group_name);
                    holder.text = textview;
                }
                else if (type == TYPE_SONG_TITLE)
                {
                    convertView = myActivity.LayoutInflater.Inflate(Resource.Layout.music_lib_song_lv, parent, false);
                    textview = convertView.FindViewById<TextView>(Resource.Id.song_title);
                    textview2 = convertView.FindViewById<TextView>(Resource.Id.artist_name);
                    option_view = convertView.FindViewById(Resource.Id.imageOptions);

                    holder.text = textview;
                    holder.text2 = textview2;
                    holder.Options = (ImageView)option_view;
                    // The title on the Tag lets the fragment's click handler tell which song's
                    // options were pressed.
                    option_view.Tag = GetItem(position);
                    option_view.SetOnClickListener(myFragment);
                }
                else if (type == TYPE_SUB_GROUP)
                {
                    convertView = myActivity.LayoutInflater.Inflate(Resource.Layout.music_lib_group_header, parent, false);
                    textview = convertView.FindViewById<TextView>(Resource.Id.music_group_header);
                    holder.text = textview;
                }

                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            //Holder here is reference to the view returned whether it's the convertview or the new one inflated; again you don't need the reference to the view you just need
            //to set the text for that view since it's probably already inflated.
            holder.text.Text = objectToParse.songTitle;

            // Only song holders have text2, so the artist and Tag refresh runs for song rows
            // alone; the Tag refresh matters because a reused row would otherwise still carry the
            // previous song's title.
            if (holder.text2 != null)
            {
                holder.text2.Text = objectToParse.artistName;
                option_view = convertView.FindViewById(Resource.Id.imageOptions);
                option_view.Tag = GetItem(position);
            }

            return convertView;
        }
    }
}
