/*
 * Shows the music library as one list that switches among songs, artists, albums and playlists,
 * with four buttons choosing the view and CurrentState recording which one is shown. Each
 * Update*View method rebuilds the list from the host activity's AllArtists data set (artist rows,
 * their albums through Artist_Album, their songs through Album_Song) or its AllPlaylists data set
 * (playlist rows and their songs through Playlist_Song). It turns that data into an array of typed
 * ListViewItem rows and installs a new CustomAdapter. Tapping a row expands it in place, while
 * OnClick posts a popup menu whose choices add to playlists, remove, play, shuffle or rename the
 * item named by the clicked view's tag, each choice read against the current state. Playlist
 * changes pass through dialog fragments whose close events carry the work on, with curSelectedItem
 * holding the item across the dialog, and the list builders and data-changing methods append
 * caught exceptions to the activity's log file.
 */
using System;
using System.IO;
using System.Collections;

using Android.Widget;

using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using System.Data;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Plugin.Permissions;

namespace com.renvetro.simplemusicplayer.Fragments
{
    /// <summary>
    /// Implements View.IOnClickListener so that views with this fragment as their listener open the
    /// item popup menu through OnClick.
    /// </summary>
    public class MusicLibrary : ListFragment, View.IOnClickListener
    {
        /// <summary>
        /// Host activity, cast in OnCreateView; every data set, file path and playback call goes
        /// through it, so it must be set before any list is built or any menu action runs.
        /// </summary>
        private MainActivity myActivity;
        /// <summary>
        /// Adapter currently on screen; each list builder replaces it, and OnListItemClick reads
        /// row types and text from it, so it must describe the list the user is tapping.
        /// </summary>
        private CustomAdapter ca;

        public Button cmdSongs;
        public Button cmdArtists;
        public Button cmdAlbums;
        public Button cmdPlaylists;
        /// <summary>
        /// Values of CurrentState. The buttons, the popup menu choice and the branches of
        /// AddItemToPlaylist and removeItem are all selected by comparing against these four
        /// numbers.
        /// </summary>
        public const int SONG_STATE = 0;
        public const int ARTISTS_STATE = 1;
        public const int ALBUMS_STATE = 2;
        public const int PLAYLISTS_STATE = 3;

        /// <summary>
        /// Which list is shown; it decides the tap behaviour, the popup menu and what the add and
        /// remove actions work on. As an int field it starts at 0, so a new fragment begins in
        /// SONG_STATE.
        /// </summary>
        public int CurrentState;
        /// <summary>
        /// Item name held while a dialog is open: AddToPlaylist stores the song, album or artist to
        /// add and RenamePlaylist stores the old playlist name, and the dialog close handlers read
        /// it back later.
        /// </summary>
        public string curSelectedItem;

        /// <summary>
        /// Inflates the layout, builds the initial song list and wires the four tab buttons.
        /// myActivity is assigned first because UpdateSongListView reads the library through it;
        /// the list can be built before the buttons are found since it only touches the adapter.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            myActivity = (MainActivity)Activity;
            View view = inflater.Inflate(Resource.Layout.musicLibrary_layout, container, false);
            UpdateSongListView();

            cmdSongs = view.FindViewById<Button>(Resource.Id.cmdSongs);
            // Each tab handler sets the state before recoloring and rebuilding, so the highlight,
            // the list and later popup menus agree; false and null mean the new list opens with
            // nothing expanded.
            cmdSongs.Click += delegate
            {
                CurrentState = SONG_STATE;
                updateButtonColors();
                UpdateSongListView();
            };
            cmdArtists = view.FindViewById<Button>(Resource.Id.cmdArtists);
            cmdArtists.Click += delegate
            {
                CurrentState = ARTISTS_STATE;
                updateButtonColors();
                UpdateArtistListView(false, null);
            };
            cmdAlbums = view.FindViewById<Button>(Resource.Id.cmdAlbums);
            cmdAlbums.Click += delegate
            {
                CurrentState = ALBUMS_STATE;
                updateButtonColors();
                UpdateAlbumListView(false, null);
            };
            cmdPlaylists = view.FindViewById<Button>(Resource.Id.cmdPlaylists);
            cmdPlaylists.Click += delegate
            {
                CurrentState = PLAYLISTS_STATE;
                updateButtonColors();
                UpdatePlaylistView(false, null);
            };
            // The initial highlight follows CurrentState, which is SONG_STATE for a new fragment
            // and so matches the song list built above.
            updateButtonColors();
            return view;
        }

        /// <summary>
        /// Highlights the button of the current state in light blue and greys the other three. The
        /// final else covers PLAYLISTS_STATE and any value outside 0 to 2. If a button has not been
        /// found yet, the exception is caught and logged.
        /// </summary>
        public void updateButtonColors()
        {
            try
            {
                if (CurrentState == SONG_STATE)
                {
                    cmdSongs.SetBackgroundColor(Color.LightBlue);
                    cmdArtists.SetBackgroundColor(Color.LightGray);
                    cmdAlbums.SetBackgroundColor(Color.LightGray);
                    cmdPlaylists.SetBackgroundColor(Color.LightGray);
                }
                else if (CurrentState == ARTISTS_STATE)
                {
                    cmdSongs.SetBackgroundColor(Color.LightGray);
                    cmdArtists.SetBackgroundColor(Color.LightBlue);
                    cmdAlbums.SetBackgroundColor(Color.LightGray);
                    cmdPlaylists.SetBackgroundColor(Color.LightGray);
                }
                else if (CurrentState == ALBUMS_STATE)
                {
                    cmdSongs.SetBackgroundColor(Color.LightGray);
                    cmdArtists.SetBackgroundColor(Color.LightGray);
                    cmdAlbums.SetBackgroundColor(Color.LightBlue);
                    cmdPlaylists.SetBackgroundColor(Color.LightGray);
                }
                else
                {
                    cmdSongs.SetBackgroundColor(Color.LightGray);
                    cmdArtists.SetBackgroundColor(Color.LightGray);
                    cmdAlbums.SetBackgroundColor(Color.LightGray);
                    cmdPlaylists.SetBackgroundColor(Color.LightBlue);
                }
            }
            catch (System.Exception ex)
            {
                // Logging needs both an activity and a log path; without them the exception is
                // dropped. The line has the form date:time: method name : exception text.
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateButtonColors : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }

        /// <summary>
        /// Expands the tapped row by rebuilding the current list with that row's text as the one to
        /// open, then passes the click on to the base class. In SONG_STATE no rebuild happens, and
        /// only the artist list can move to another tab.
        /// </summary>
        public override void OnListItemClick(ListView l, View v, int position, long id)
        {
            if (CurrentState == ARTISTS_STATE)
            {
                // Album rows under an expanded artist are TYPE_SUB_GROUP and carry the
                // four-character "  - " prefix added by UpdateArtistListView; Substring(4) strips
                // it so the text matches AlbumTitle. Example: "  - Live" becomes "Live", and the
                // view switches to albums with Live expanded.
                if (ca.GetItemViewType(position) == CustomAdapter.TYPE_SUB_GROUP)
                {
                    string item = ca.GetItem(position).ToString();
                    item = item.Substring(4);
                    // The placeholder album title is not opened; UpdateAlbumListView leaves that
                    // title out of the album list as well.
                    if (string.Compare("No Album Exists", item) == 0)
                        return;
                    CurrentState = ALBUMS_STATE;
                    updateButtonColors();
                    UpdateAlbumListView(true, item);
                }
                else
                {
                    // Artist rows and letter headings both land here; text that matches no artist
                    // name rebuilds the list with nothing expanded.
                    UpdateArtistListView(true, ca.GetItem(position).ToString());
                }
            }
            else if (CurrentState == ALBUMS_STATE)
            {
                // Album rows, headings and song rows all re-expand by the row's text; a song row
                // keeps its "  - " prefix, so it matches no album unless a title carries the same
                // prefix, and the list then shows collapsed.
                UpdateAlbumListView(true, ca.GetItem(position).ToString());
            }
            else if (CurrentState == PLAYLISTS_STATE)
            {
                UpdatePlaylistView(true, ca.GetItem(position).ToString());
            }
            base.OnListItemClick(l, v, position, id);
        }

        /// <summary>
        /// Runnable posted by OnClick that opens the popup menu for one view when the view's
        /// message queue runs it; it extends Java.Lang.Object so Android can hold it as a Java
        /// Runnable.
        /// </summary>
        private class MyRunnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            private readonly View myView;
            private readonly MusicLibrary myPopupListFragment;

            public MyRunnable(View view, MusicLibrary popupListFragment
                )
            {
                myView = view;
                myPopupListFragment = popupListFragment;
            }

            public void Run()
            {
                myPopupListFragment.ShowPopupMenu(myView);
            }
        }

        /// <summary>
        /// Maps a popup menu choice to a fragment method, passing the item name taken from the
        /// view's tag when the menu was built. Because the fragment methods branch on CurrentState,
        /// the same call acts on a song, album, artist or playlist depending on the list shown.
        /// </summary>
        private class MyOnMenuItemClickListener : Java.Lang.Object, Android.Support.V7.Widget.PopupMenu.IOnMenuItemClickListener
        {
            private readonly CustomAdapter myAdapter;
            private readonly string myItemTag;
            private MusicLibrary myFrag;
            public MyOnMenuItemClickListener(MusicLibrary frag, CustomAdapter adapter,
                string itemTag)
            {
                myAdapter = adapter;
                myItemTag = itemTag;
                myFrag = frag;
            }
            public bool OnMenuItemClick(IMenuItem item)
            {
                switch (item.ItemId)
                {
                    // The three add ids share one path; AddItemToPlaylist later uses CurrentState
                    // to decide whether the tag names a song, an album or an artist.
                    case Resource.Id.addAlbumToPlaylist:
                    case Resource.Id.addArtistToPlaylist:
                    case Resource.Id.addSongToPlaylist:
                        {
                            myFrag.AddToPlaylist(myItemTag);
                            break;
                        }
                    // Every remove id calls removeItem, which chooses what to delete from
                    // CurrentState, not from the id chosen here.
                    case Resource.Id.delete_song:
                        {
                            myFrag.removeItem(myItemTag);
                            break;
                        }
                    case Resource.Id.removeSongAlbum:
                        {
                            myFrag.removeItem(myItemTag);
                            break;
                        }
                    case Resource.Id.removeSongArtist:
                        {
                            myFrag.removeItem(myItemTag);
                            break;
                        }
                    case Resource.Id.removePlaylist:
                        {
                            myFrag.removeItem(myItemTag);
                            break;
                        }
                    // Plays only the tagged song; no next song is given.
                    case Resource.Id.playSong:
                        {
                            myFrag.PlaySong(myItemTag, null);
                            break;
                        }
                    // Each play and shuffle pair differs only in the shuffle flag passed on.
                    case Resource.Id.playArtist:
                        {
                            myFrag.setArtistPlaylist(myItemTag, false);
                            break;
                        }
                    case Resource.Id.shuffleArtist:
                        {
                            myFrag.setArtistPlaylist(myItemTag, true);
                            break;
                        }
                    case Resource.Id.playAlbum:
                        {
                            myFrag.setAlbumPlaylist(myItemTag, false);
                            break;
                        }
                    case Resource.Id.shuffleAlbum:
                        {
                            myFrag.setAlbumPlaylist(myItemTag, true);
                            break;
                        }
                    case Resource.Id.playPlaylist:
                        {
                            myFrag.setPlaylist(myItemTag, false);
                            break;
                        }
                    case Resource.Id.shufflePlaylist:
                        {
                            myFrag.setPlaylist(myItemTag, true);
                            break;
                        }
                    // This id opens the playlist name dialog through GetPlaylistName and does not
                    // pass the item tag.
                    case Resource.Id.deletePlaylist:
                        {
                            myFrag.GetPlaylistName();
                            break;
                        }
                    case Resource.Id.renamePlaylist:
                        {
                            myFrag.RenamePlaylist(myItemTag);
                            break;
                        }
                }
                // Returning false reports the click to the popup menu as not consumed.
                return false;
            }

        }

        /// <summary>
        /// Builds and shows a popup anchored at the clicked view, choosing the menu resource by
        /// CurrentState; the artist list uses the single delete menu, and a state outside the four
        /// inflates no items. The tag string is captured in the listener now, so the chosen action
        /// applies to that item.
        /// </summary>
        private void ShowPopupMenu(View view)
        {
            CustomAdapter adapter = (CustomAdapter)ListAdapter;
            string item = (string)view.Tag;
            Android.Support.V7.Widget.PopupMenu popMenu = new Android.Support.V7.Widget.PopupMenu(Activity, view);
            switch (CurrentState)
            {
                case SONG_STATE:
                    popMenu.MenuInflater.Inflate(Resource.Menu.songs_lib_menu, popMenu.Menu);
                    break;
                case ALBUMS_STATE:
                    popMenu.MenuInflater.Inflate(Resource.Menu.album_lib_menu, popMenu.Menu);
                    break;
                case ARTISTS_STATE:
                    popMenu.MenuInflater.Inflate(Resource.Menu.delete_single_menu, popMenu.Menu);
                    break;
                case PLAYLISTS_STATE:
                    popMenu.MenuInflater.Inflate(Resource.Menu.playlist_menu, popMenu.Menu);
                    break;
            }
            popMenu.SetOnMenuItemClickListener(new MyOnMenuItemClickListener(this, adapter, item));
            popMenu.Show();
        }

        /// <summary>
        /// Forwards to the activity's playlist playback; shuffle comes from the menu choice, and
        /// the last two arguments are fixed here.
        /// </summary>
        public void setPlaylist(string item, bool shuffle)
        {
            myActivity.PlayPlaylist(item, shuffle, false, null);
        }

        /// <summary>
        /// Same forwarding for an artist's songs, with the shuffle flag from the menu.
        /// </summary>
        public void setArtistPlaylist(string item, bool shuffle)
        {
            myActivity.artistPlaylist(item, shuffle, false, null);
        }

        /// <summary>
        /// Same forwarding for an album's songs, with the shuffle flag from the menu.
        /// </summary>
        public void setAlbumPlaylist(string item, bool shuffle)
        {
            myActivity.albumPlaylist(item, shuffle, false, null);
        }

        /// <summary>
        /// Opens the playlist chooser dialog for one item. Any previous dialog tagged ChoosePL is
        /// removed in the same transaction so only one is shown. The item is saved in
        /// curSelectedItem and the close handler attached before Show, because the close event
        /// carries no item and NewFragment_DialogClosed continues from these fields.
        /// </summary>
        public void AddToPlaylist(string item)
        {
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("ChoosePL");
            if (prev != null)
            {
                ft.Remove(prev);
            }
            // The transaction goes on the back stack, so the back button pops the dialog.
            ft.AddToBackStack(null);
            PlaylistDialogFrag newFragment = PlaylistDialogFrag.NewInstance(null);
            newFragment.DialogClosed += NewFragment_DialogClosed;
            curSelectedItem = item;
            newFragment.Show(ft, "ChoosePL");
        }

        /// <summary>
        /// Copies songs into the playlist named by myActivity.mlSelectedPlaylist, picking them from
        /// curSelectedItem by CurrentState: one song by title, every song of an album, or every
        /// song of every album of an artist. Only the first match is used, so of two albums with
        /// one title only the first in artist order is copied; PLAYLISTS_STATE adds nothing.
        /// </summary>
        public void AddItemToPlaylist()
        {
            DataRow PL = null;
            int iCount;

            try
            {
                iCount = 0;
                // Linear search for the first playlist row with the chosen name; duplicate
                // playlist names resolve to the earliest row.
                while (iCount < myActivity.AllPlaylists.Tables["Playlist"].Rows.Count)
                {
                    if (string.Compare(myActivity.mlSelectedPlaylist,
                          myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount]["Name"].ToString()) == 0)
                    {
                        PL = myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount];
                        break;
                    }
                    iCount++;
                }
                // No playlist has that name: return before anything is added or saved.
                if (PL == null) return;

                if (CurrentState == SONG_STATE)
                {
                    foreach (DataRow df in myActivity.AllArtists.Tables["Artist"].Rows)
                    {
                        foreach (DataRow aw in df.GetChildRows("Artist_Album"))
                        {
                            DataRow[] songRows = aw.GetChildRows("Album_Song");
                            for (int sCount = 0; sCount < songRows.Length; sCount++)
                            {
                                if (string.Compare(curSelectedItem, songRows[sCount]["SongTitle"].ToString()) == 0)
                                {
                                    // Values follow the Song table's column order: title, path,
                                    // album art, artist name from the parent artist row, then 1;
                                    // SetParentRow links the new row to the chosen playlist.
                                    object[] objArray = { songRows[sCount]["SongTitle"].ToString(),
                                        songRows[sCount]["Path"].ToString(),
                                        songRows[sCount]["AlbumArt"].ToString(),
                                        df["Name"].ToString(),
										1};
                                    myActivity.AllPlaylists.Tables["Song"].Rows.Add(objArray).SetParentRow(PL);
                                    // The playlist data set is written right after the single row
                                    // is added, and the return stops at the first song with this
                                    // title, so a title shared by two songs adds only the first
                                    // one found.
                                    myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                                    myActivity.saveDataFiles();
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (CurrentState == ALBUMS_STATE)
                {
                    foreach (DataRow df in myActivity.AllArtists.Tables["Artist"].Rows)
                    {
                        DataRow[] ar = df.GetChildRows("Artist_Album");
                        for (int j = 0; j < ar.Length; j++)
                        {
                            if (string.Compare(curSelectedItem, ar[j]["AlbumTitle"].ToString()) == 0)
                            {
                                DataRow[] songRows = ar[j].GetChildRows("Album_Song");
                                for (int x = 0; x < songRows.Length; x++)
                                {
                                    object[] objArray = { songRows[x]["SongTitle"].ToString(),
                                        songRows[x]["Path"].ToString(),
                                        songRows[x]["AlbumArt"].ToString(),
                                        df["Name"].ToString(),
										1};
                                    // All of the album's songs are added before the file is
                                    // written once. Example: an album with 3 songs adds 3 Song
                                    // rows under the playlist, each carrying the album's artist
                                    // name.
                                    myActivity.AllPlaylists.Tables["Song"].Rows.Add(objArray).SetParentRow(PL);
                                }
                                myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                                myActivity.saveDataFiles();
                                return;
                            }
                        }
                    }
                }
                else if (CurrentState == ARTISTS_STATE)
                {
                    // Songs of every album of the first artist with this name are added in album
                    // order, then the files are written once.
                    foreach (DataRow dr in myActivity.AllArtists.Tables["Artist"].Rows)
                    {
                        if (string.Compare(curSelectedItem, dr["Name"].ToString()) == 0)
                        {
                            foreach (DataRow al in dr.GetChildRows("Artist_Album"))
                            {
                                DataRow[] songRows = al.GetChildRows("Album_Song");
                                for (int x = 0; x < songRows.Length; x++)
                                {
                                    object[] objArray = { songRows[x]["SongTitle"].ToString(),
                                        songRows[x]["Path"].ToString(),
                                        songRows[x]["AlbumArt"].ToString(),
                                        dr["Name"].ToString(),
										1};
                                    myActivity.AllPlaylists.Tables["Song"].Rows.Add(objArray).SetParentRow(PL);
                                }
                            }
                            myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                            myActivity.saveDataFiles();
                            return;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": AddItemToPlaylist : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }

        /// <summary>
        /// Continues after the chooser closes. The Create New choice opens the name dialog, whose
        /// close leads to AddItemToPlaylist; any other choice adds at once. The check reads
        /// mlSelectedPlaylist, so the chooser's choice must be stored there before DialogClosed is
        /// raised.
        /// </summary>
        private void NewFragment_DialogClosed(object sender, EventArgs e)
        {
            if (string.Compare(myActivity.mlSelectedPlaylist, "Create New") == 0)
            {
                // Any earlier dialog tagged dialog is removed in the same transaction, so only one
                // name dialog is shown.
                FragmentTransaction ft = FragmentManager.BeginTransaction();
                Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("dialog");
                if (prev != null)
                {
                    ft.Remove(prev);
                }
                ft.AddToBackStack(null);
                // Create and show the dialog.
                newPlaylistDialogFrag newFragment = newPlaylistDialogFrag.NewInstance(null);
                newFragment.DialogClosed += FragGetName_DialogClosed;
                newFragment.Show(ft, "dialog");
            }
            else
            {
                AddItemToPlaylist();
            }
        }

        /// <summary>
        /// Runs when the name dialog closes; AddItemToPlaylist then looks up the playlist by the
        /// name now in mlSelectedPlaylist and still uses the item saved in curSelectedItem by
        /// AddToPlaylist.
        /// </summary>
        private void FragGetName_DialogClosed(object sender, EventArgs e)
        {
            AddItemToPlaylist();
        }

        /// <summary>
        /// Starts a rename: stores the old name in curSelectedItem and opens the same name dialog
        /// used for new playlists; the rename itself happens in RenameFrag_DialogClosed.
        /// </summary>
        public void RenamePlaylist(string item)
        {
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("dialog");
            if (prev != null)
            {
                ft.Remove(prev);
            }
            ft.AddToBackStack(null);
            curSelectedItem = item;
            // Create and show the dialog.
            newPlaylistDialogFrag newFragment = newPlaylistDialogFrag.NewInstance(null);
            newFragment.DialogClosed += RenameFrag_DialogClosed;
            newFragment.Show(ft, "dialog");
        }

        /// <summary>
        /// Finishes a rename with the new name held in mlSelectedPlaylist, then shows the playlists
        /// collapsed and saves. Example: rows Road, Gym, Trip, with Trip the new name and Road the
        /// old: the backward loop deletes index 2, and the forward loop finds Road at index 0 and
        /// renames it Trip.
        /// </summary>
        private void RenameFrag_DialogClosed(object sender, EventArgs e)
        {
            try
            {
                int iCount = myActivity.AllPlaylists.Tables["Playlist"].Rows.Count - 1;
                // The name dialog has just added an empty playlist with the new name at the end,
                // so the last playlist with that name is deleted first. A playlist that had the
                // name before, the renamed one included, keeps its songs.
                while (iCount >= 0)
                {
                    if (string.Compare(myActivity.mlSelectedPlaylist,
                        myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount]["Name"].ToString()) == 0)
                    {
                        myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount].Delete();
                        break;
                    }
                    iCount--;
                }
                // Only the first row with the old name is renamed; any later playlist with the
                // same old name keeps it.
                iCount = 0;
                while (iCount < myActivity.AllPlaylists.Tables["Playlist"].Rows.Count)
                {
                    if (string.Compare(curSelectedItem,
                        myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount]["Name"].ToString()) == 0)
                    {
                        myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount]["Name"] = myActivity.mlSelectedPlaylist;
                        break;
                    }
                    iCount++;
                }
                // The list is rebuilt before the file is written, so a failure while saving is
                // logged after the view already shows the new name.
                CurrentState = PLAYLISTS_STATE;
                updateButtonColors();
                UpdatePlaylistView(false, null);
                myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                myActivity.saveDataFiles();
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": RenameFrag_DialogClosed : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }

        /// <summary>
        /// Shows the name dialog with no close handler attached, so this fragment does not rebuild
        /// its list when that dialog closes.
        /// </summary>
        public void GetPlaylistName()
        {
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("dialog");
            if (prev != null)
            {
                ft.Remove(prev);
            }
            ft.AddToBackStack(null);
            // Create and show the dialog.
            newPlaylistDialogFrag.NewInstance(null).Show(ft, "dialog");
        }

        /// <summary>
        /// Deletes the first item named item from the list given by CurrentState, then writes the
        /// artist file, saves the data files and asks the activity to refresh the library. Deleting
        /// a song can cascade upward: an album with no songs left is deleted, and an artist with no
        /// albums left is deleted too.
        /// </summary>
        public void removeItem(string item)
        {
            int iCount;
            bool done = false;
            try
            {
                if (CurrentState == SONG_STATE)
                {
                    iCount = 0;
                    while (iCount < myActivity.AllArtists.Tables["Artist"].Rows.Count)
                    {
                        DataRow[] drArray = myActivity.AllArtists.Tables["Artist"].Rows[iCount].GetChildRows("Artist_Album");
                        for (int j = 0; j < drArray.Length; j++)
                        {
                            DataRow[] songRows = drArray[j].GetChildRows("Album_Song");
                            for (int index = 0; index < songRows.Length; index++)
                            {
                                if (string.Compare(item, songRows[index]["SongTitle"].ToString()) == 0)
                                {
                                    // tmpCount == 1 means the deleted song was the album's only
                                    // song. Example: an artist with 1 album holding 1 song loses
                                    // the song, then the album, then the artist row.
                                    int tmpCount = songRows.Length;
                                    songRows[index].Delete();
                                    if (tmpCount == 1)
                                    {
                                        int tmpcount = drArray.Length;
                                        drArray[j].Delete();
                                        if (tmpcount == 1)
                                        {
                                            myActivity.AllArtists.Tables["Artist"].Rows[iCount].Delete();
                                        }
                                    }
                                    // done stops all three loops, so a title shared by several
                                    // songs deletes only the first one found.
                                    done = true;
                                    break;
                                }
                            }
                            if (done) break;
                        }
                        if (done) break;
                        iCount++;
                    }
                }
                else if (CurrentState == ALBUMS_STATE)
                {
                    iCount = 0;
                    while (iCount < myActivity.AllArtists.Tables["Artist"].Rows.Count)
                    {
                        DataRow[] drArray = myActivity.AllArtists.Tables["Artist"].Rows[iCount].GetChildRows("Artist_Album");
                        for (int j = 0; j < drArray.Length; j++)
                        {
                            if (string.Compare(item, drArray[j]["AlbumTitle"].ToString()) == 0)
                            {
                                // An album that was the artist's only album takes the artist row
                                // with it.
                                int tmpcount = drArray.Length;
                                drArray[j].Delete();
                                if (tmpcount == 1)
                                {
                                    myActivity.AllArtists.Tables["Artist"].Rows[iCount].Delete();
                                }
                                done = true;
                                break;
                            }
                        }
                        if (done) break;
                        iCount++;
                    }
                }
                else if (CurrentState == ARTISTS_STATE)
                {
                    iCount = 0;
                    while (iCount < myActivity.AllArtists.Tables["Artist"].Rows.Count)
                    {
                        if (string.Compare(item, myActivity.AllArtists.Tables["Artist"].Rows[iCount]["Name"].ToString()) == 0)
                        {
                            // Only the artist row itself is deleted here; what happens to its
                            // album and song rows depends on the data set's relation settings.
                            myActivity.AllArtists.Tables["Artist"].Rows[iCount].Delete();
                            break;
                        }
                        iCount++;
                    }
                }
                else if (CurrentState == PLAYLISTS_STATE)
                {
                    iCount = 0;
                    while (iCount < myActivity.AllPlaylists.Tables["Playlist"].Rows.Count)
                    {
                        if (string.Compare(item, myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount]["Name"].ToString()) == 0)
                        {
                            // The playlist file is written only here, when a playlist row is
                            // actually deleted.
                            myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount].Delete();
                            myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                            break;
                        }
                        iCount++;
                    }
                }
                // The artist file is written in every state, including PLAYLISTS_STATE where the
                // artist data has not changed.
                myActivity.AllArtists.WriteXml(myActivity.aFile);
                myActivity.saveDataFiles();
                ListView.RefreshDrawableState();

                // The activity's updateMusicLibrary(false) follows the save; this method calls no
                // list builder itself.
                myActivity.updateMusicLibrary(false);
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    // This log line has the date but no time, unlike the other handlers in this
                    // class.
                    string str = DateTime.Now.ToShortDateString() + ": removeItem : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, str);
                }
            }
        }

        /// <summary>
        /// Sets the song sources in the activity and then updates its now-playing state, in that
        /// order; the popup passes null as the next song.
        /// </summary>
        public void PlaySong(string songTitle, string nextSong)
        {
            try
            {
                myActivity.SetSongUrls(songTitle, nextSong);
                myActivity.setNowPlaying();
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": PlaySong : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }


        /// <summary>
        /// Lists all playlists in data-set order, with the songs of PLName inserted under its row
        /// when showSongs is set, then scrolls to that row. curIndex walks the playlist rows while
        /// iCount walks output slots. Example: playlists A, B, C and PLName B with 2 songs give 5
        /// slots A, B, song, song, C, and printIndex 1.
        /// </summary>
        public void UpdatePlaylistView(bool showSongs, string PLName)
        {
            DataRow[] songRows = null;
            int iCount;
            int numSongs = 0;
            int printIndex = 0;

            try
            {
                if (showSongs)
                {
                    iCount = 0;
                    while (iCount < myActivity.AllPlaylists.Tables["Playlist"].Rows.Count)
                    {
                        if (showSongs && string.Compare(PLName,
                            myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount]["Name"].ToString()) == 0)
                        {
                            songRows = myActivity.AllPlaylists.Tables["Playlist"].Rows[iCount].GetChildRows("Playlist_Song");
                            // Slot count is every playlist plus this playlist's songs, since all
                            // playlists stay visible and only one is expanded.
                            numSongs = myActivity.AllPlaylists.Tables["Playlist"].Rows.Count + songRows.Length;
                            break;
                        }
                        iCount++;
                    }
                }
                // A name that is no playlist, such as a tapped song row, shows the playlists
                // collapsed.
                if (songRows == null)
                {
                    numSongs = myActivity.AllPlaylists.Tables["Playlist"].Rows.Count;
                }
                ListViewItem[] strArray = new ListViewItem[numSongs];
                int curIndex = 0;
                for (iCount = 0; iCount < numSongs; iCount++)
                {
                    // curIndex++ takes the next playlist row, and the check below reads the same
                    // row back through curIndex - 1.
                    strArray[iCount] = new ListViewItem(myActivity.AllPlaylists.Tables["Playlist"].Rows[curIndex++]["Name"].ToString(), CustomAdapter.TYPE_SONG_TITLE);
                    if (showSongs && string.Compare(PLName,
                        myActivity.AllPlaylists.Tables["Playlist"].Rows[curIndex - 1]["Name"].ToString()) == 0)
                    {
                        printIndex = iCount;
                        // ++iCount writes each song into the slot after its playlist and leaves
                        // iCount on the last song, so the loop's own increment moves on to the
                        // next free slot.
                        for (int j = 0; j < songRows.Length; j++)
                        {
                            strArray[++iCount] = new ListViewItem(songRows[j]["SongTitle"].ToString(), CustomAdapter.TYPE_SUB_GROUP);
                        }
                    }
                }

                ca = new CustomAdapter(this, myActivity, strArray);
                ListAdapter = ca;
                // Scrolls to the expanded playlist, or to the top when none is expanded.
                SetSelection(printIndex);
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": UpdatePlaylistView : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }

        /// <summary>
        /// Builds the artist list: artists sorted by name, a one-letter heading before each run of
        /// names sharing a first character, and each artist row showing its album count. When
        /// showAlbums is set, albums of the artist named artistTitle are inserted below its row
        /// with the "  - " prefix that OnListItemClick strips again.
        /// </summary>
        public void UpdateArtistListView(bool showAlbums, string artistTitle)
        {
            try
            {
                ArrayList artists = new ArrayList();
                ArrayList printStr = new ArrayList();
                ArrayList countList = new ArrayList();
                ArrayList numList = new ArrayList();
                ArrayList albumList = new ArrayList();
                int iCount, totCount;
                int printIndex = 0;

                // albumList gathers the albums of every artist whose name equals artistTitle, so
                // two artists with one name both add to the same inserted list.
                foreach(DataRow dr in myActivity.AllArtists.Tables["Artist"].Rows)
                {
                    DataRow[] albumRows = dr.GetChildRows("Artist_Album");
                    artists.Add(dr["Name"].ToString());
                    countList.Add(albumRows.Length);
                    if (showAlbums && string.Compare(artistTitle,
                        dr["Name"].ToString()) == 0)
                    {
                        for (int x = 0; x < albumRows.Length; x++)
                        {
                            albumList.Add( "  - " + albumRows[x]["AlbumTitle"].ToString());
                        }
                    }
                }

                // Array.Sort orders the names and moves each album count along with its name,
                // keeping the two arrays aligned by index.
                object[] countArray = countList.ToArray();
                object[] artistArray = artists.ToArray();
                System.Array.Sort(artistArray, countArray);
                string strLetter;
                string first = "";
                for (iCount = 0; iCount < artistArray.Length; iCount++)
                {
                    // Substring(0, 1) takes the first character; an empty name throws here, and
                    // the catch logs it and leaves the previous adapter in place.
                    strLetter = artistArray[iCount].ToString().Substring(0, 1);
                    if (strLetter != first)
                    {
                        // Headings go into both parallel lists, with an empty count, so printStr
                        // and numList keep the same indexes. Example: Alpha, Arc, Beta become A,
                        // Alpha, Arc, B, Beta.
                        printStr.Add( strLetter);
                        numList.Add( "");
                        first = strLetter;
                    }
                    printStr.Add(artistArray[iCount]);
                    numList.Add(countArray[iCount]);
                }
                // myCount indexes printStr and numList while iCount indexes the output, which runs
                // ahead by the number of inserted album rows.
                int myCount = 0;
                if (showAlbums)
                {
                    // Slots are headings and artists plus the inserted albums; albumList is empty
                    // when nothing matched, so totCount then equals printStr.Count.
                    totCount = printStr.Count + albumList.Count;
                }
                else
                {
                    totCount = printStr.Count;
                }
                ListViewItem[] strArray = new ListViewItem[totCount];
                for (iCount = 0; iCount < totCount; iCount++)
                {
                    // One-character entries are treated as the letter headings added above.
                    if (printStr[myCount].ToString().Length == 1)
                    {
                        strArray[iCount] = new ListViewItem(printStr[myCount++].ToString(), CustomAdapter.TYPE_SONG_GROUP_TITLE);
                    }
                    else if (showAlbums && string.Compare(artistTitle, printStr[myCount].ToString()) == 0)
                    {
                        printIndex = iCount;
                        strArray[iCount] = new ListViewItem(printStr[myCount].ToString(), CustomAdapter.TYPE_SONG_TITLE);
                        // The count goes into the item's artistName field as text: 1 gives "1
                        // album", and any other number, 0 included, gives for example "3 albums".
                        if (string.Compare(numList[myCount].ToString(), "1") == 0)
                        {
                            strArray[iCount].artistName = numList[myCount++].ToString() + " album";
                        }
                        else
                        {
                            strArray[iCount].artistName = numList[myCount++].ToString() + " albums";
                        }

                        // Albums follow their artist in data-set order, not sorted; ++iCount
                        // places them in the slots after the artist row.
                        for (int j = 0; j < albumList.Count; j++)
                        {
                            strArray[++iCount] = new ListViewItem(albumList[j].ToString(), CustomAdapter.TYPE_SUB_GROUP);
                        }
                    }
                    else
                    {
                        strArray[iCount] = new ListViewItem(printStr[myCount].ToString(), CustomAdapter.TYPE_SONG_TITLE);
                        if (string.Compare(numList[myCount].ToString(), "1") == 0)
                        {
                            strArray[iCount].artistName = numList[myCount++].ToString() + " album";
                        }
                        else
                        {
                            strArray[iCount].artistName = numList[myCount++].ToString() + " albums";
                        }
                    }
                }
                ca = new CustomAdapter(this, myActivity, strArray);
                ListAdapter = ca;
                SetSelection(printIndex);
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": UpdateArtistListView : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }

        /// <summary>
        /// Builds the album list across all artists, sorted by album title with letter headings,
        /// each album row carrying its artist's name. When showSongs is set, the songs of albums
        /// titled albumTitle, prefixed with "  - ", are inserted under the first row with that
        /// title, and the list scrolls there.
        /// </summary>
        public void UpdateAlbumListView(bool showSongs, string albumTitle)
        {
            try
            {
                ArrayList albums = new ArrayList();
                ArrayList print = new ArrayList();
                ArrayList artistList = new ArrayList();
                ArrayList artistString = new ArrayList();
                ArrayList songString = new ArrayList();
                int totCount;
                int printIndex = 0;

                foreach (DataRow dr in myActivity.AllArtists.Tables["Artist"].Rows)
                {
                    DataRow[] albumRows = dr.GetChildRows("Artist_Album");

                    for (int x = 0; x < albumRows.Length; x++)
                    {
                        albums.Add(albumRows[x]["AlbumTitle"].ToString());
                        artistList.Add(dr["Name"].ToString());
                        if (showSongs && string.Compare(albumTitle,
                            albumRows[x]["AlbumTitle"].ToString()) == 0)
                        {
                            DataRow[] songRows = albumRows[x].GetChildRows("Album_Song");
                            for (int y = 0; y < songRows.Length; y++)
                            {
                                songString.Add("  - " + songRows[y]["SongTitle"].ToString());
                            }
                        }
                    }
                }
                // Titles are sorted with artist names carried along, so Array2[i] stays the artist
                // of Array1[i].
                string[] Array1 = (string[])albums.ToArray(typeof(string));
                string[] Array2 = (string[])artistList.ToArray(typeof(string));
                System.Array.Sort(Array1, Array2);

                string strLetter;
                string first = "";
                for (int iCount = 0; iCount < Array1.Length; iCount++)
                {
                    // Placeholder albums titled No Album Exists are left out entirely, together
                    // with their artist entry, so they get neither a row nor a heading.
                    if (string.Compare("No Album Exists", Array1[iCount]) != 0)
                    {
                        strLetter = Array1[iCount].ToString().Substring(0, 1);
                        if (strLetter != first)
                        {
                            print.Add(strLetter);
                            artistString.Add("");
                            first = strLetter;
                        }
                        print.Add(Array1[iCount]);
                        artistString.Add(Array2[iCount]);
                    }
                }
                int myCount = 0;
                if (showSongs)
                {
                    // Inserted songs add slots beyond headings and albums; songString is empty
                    // when no album matched, so totCount then equals print.Count.
                    totCount = print.Count + songString.Count;
                }
                else
                {
                    totCount = print.Count;
                }
                ListViewItem[] strArray = new ListViewItem[totCount];
                for (int iCount = 0; iCount < totCount; iCount++)
                {
                    // One-character entries are the letter headings, which get an empty artist
                    // name.
                    if (print[myCount].ToString().Length == 1)
                    {
                        strArray[iCount] = new ListViewItem(print[myCount++].ToString(), CustomAdapter.TYPE_SONG_GROUP_TITLE);
                    }
                    else if (showSongs && string.Compare(albumTitle, print[myCount].ToString()) == 0)
                    {
                        printIndex = iCount;
                        strArray[iCount] = new ListViewItem(print[myCount].ToString(), CustomAdapter.TYPE_SONG_TITLE);
                        strArray[iCount].artistName = artistString[myCount++].ToString();
                        for (int x = 0; x < songString.Count; x++)
                        {
                            strArray[++iCount] = new ListViewItem(songString[x].ToString(), CustomAdapter.TYPE_SUB_GROUP);
                        }
                        // songString holds the songs of every album with this title, so only the
                        // first such album row is expanded.
                        showSongs = false;
                    }
                    else
                    {
                        strArray[iCount] = new ListViewItem(print[myCount].ToString(), CustomAdapter.TYPE_SONG_TITLE);
                        strArray[iCount].artistName = artistString[myCount++].ToString();
                    }
                }

                ca = new CustomAdapter(this, myActivity, strArray);
                ListAdapter = ca;
                SetSelection(printIndex);
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": UpdateAlbumListView : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }

        /// <summary>
        /// Builds the song list: every song of every album of every artist, sorted by title with
        /// letter headings, each row carrying its artist's name. Songs with the same title stay
        /// separate rows. Unlike the other builders it never expands a row and does not call
        /// SetSelection.
        /// </summary>
        public void UpdateSongListView()
        {
            try
            {
                ArrayList songs = new ArrayList();
                ArrayList artists = new ArrayList();
                ArrayList printStr = new ArrayList();
                ArrayList artistStr = new ArrayList();

                foreach (DataRow df in myActivity.AllArtists.Tables["Artist"].Rows)
                {
                    foreach (DataRow ds in df.GetChildRows("Artist_Album"))
                    {
                        DataRow[] songRows = ds.GetChildRows("Album_Song");
                        for (int j = 0; j < songRows.Length; j++)
                        {
                            // songs and artists grow together, one entry per song, so index i in
                            // each describes the same song.
                            songs.Add(songRows[j]["SongTitle"].ToString());
                            artists.Add(df["Name"].ToString());
                        }

                    }
                }

                object[] temp1, temp2;
                temp1 = songs.ToArray();
                temp2 = artists.ToArray();
                // Sorting by title carries each artist name along with its song.
                System.Array.Sort(temp1, temp2);

                string strLetter;
                string first = "";
                for (int iCount = 0; iCount < temp1.Length; iCount++)
                {
                    // An empty song title makes Substring throw; the exception is logged and the
                    // previous adapter stays on screen.
                    strLetter = temp1[iCount].ToString().Substring(0, 1);
                    if (strLetter != first)
                    {
                        printStr.Add(strLetter);
                        artistStr.Add("");
                        first = strLetter;
                    }
                    printStr.Add(temp1[iCount]);
                    artistStr.Add(temp2[iCount]);
                }
                // Output and printStr indexes match here, since no rows are inserted.
                ListViewItem[] strArray = new ListViewItem[printStr.Count];
                for (int myCount = 0; myCount < printStr.Count; myCount++)
                {
                    if (printStr[myCount].ToString().Length == 1)
                    {
                        strArray[myCount] = new ListViewItem(printStr[myCount].ToString(), CustomAdapter.TYPE_SONG_GROUP_TITLE);
                    }
                    else
                    {
                        strArray[myCount] = new ListViewItem(printStr[myCount].ToString(), CustomAdapter.TYPE_SONG_TITLE);
                        strArray[myCount].artistName = artistStr[myCount].ToString();
                    }
                }

                ca = new CustomAdapter(this, myActivity, strArray);
                ListAdapter = ca;
            }
            catch (System.Exception ex)
            {
                if ((myActivity != null) && (myActivity.logFile != null))
                {
                    string str = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": UpdateSongListView : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, str);
                }
            }
        }


        /// <summary>
        /// Posts the popup to the clicked view's queue rather than showing it here, so
        /// ShowPopupMenu runs after this click handler returns.
        /// </summary>
        public void OnClick(View view)
        {
            view.Post(new MyRunnable(view, this));
        }
    }
}
