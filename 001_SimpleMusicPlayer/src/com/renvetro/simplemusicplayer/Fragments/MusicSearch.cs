/*
 * Lets the user browse folders, starting from two default roots kept by MainActivity, and scan a
 * chosen folder tree for .mp3 and .wma songs to add to the music library. RefreshFilesList fills
 * two parallel lists: display names go to the adapter, and curVisibleThings keeps the full path at
 * the same position, so row clicks and the context menu can map a position back to a folder.
 * FindMusicFiles gathers files recursively and runs CheckSongs on a background task for each
 * format. CheckSongs reads tags, skips songs that are excluded or already stored, and adds linked
 * Artist, Album and Song rows to MainActivity's AllArtists DataSet before writing it out. The
 * found and skipped counters are shared fields changed on worker threads, and the text views
 * showing them are updated through RunOnUiThread.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Android.Widget.AdapterView;

namespace com.renvetro.simplemusicplayer.Fragments
{
    public class MusicSearch : ListFragment
    {
        public static readonly Guid Content_Description_Object = new Guid("75B22633-668E-11CF-A6D9-00AA0062CE6C");
        public static readonly Guid Extended_Content_Description_Object = new Guid("D2D0A440-E307-11D2-97F0-00A0C95EA850");
        public static readonly string wmAlbumTitle = "WM/AlbumTitle";
        public static readonly string wmAlbumArtist = "WM/AlbumArtist";

        /// <summary>
        /// Created empty in OnCreate and refilled through AddDirectoryContents on each listing.
        /// </summary>
        private FileListAdapter _adapter;
        /// <summary>
        /// Set only after a listing completes; the context menu uses its Parent when the "../" row
        /// is long-pressed.
        /// </summary>
        private DirectoryInfo _directory;
        /// <summary>
        /// True while FindMusicFiles runs; it is cleared even when the search fails.
        /// </summary>
        private bool searching;
        /// <summary>
        /// Full paths parallel to the visible rows: the default root paths at the top level,
        /// otherwise "../" followed by subfolder paths.
        /// </summary>
        private IList<string> curVisibleThings = new List<string>();
        /// <summary>
        /// The folder string last listed successfully, either a default name or a path; the search
        /// button scans it and "../" climbs from it. It is null until a folder is opened.
        /// </summary>
        private string LastDir;
        private MainActivity myActivity;

        public Button cmdSearchFS;
        public TextView txtSearchFound;
        public TextView txtSearchSkipped;
        /// <summary>
        /// Both counters are reset at the start of each FindMusicFiles and keep counting across the
        /// mp3 pass and the wma pass.
        /// </summary>
        public int songFoundCnt;
        public int songSkippedCnt;

        public override void OnCreateContextMenu(IContextMenu menu, View vValue, IContextMenuContextMenuInfo menuInfo)
        {
            menu.SetHeaderTitle("Search Options");
            // OnContextItemSelected does not check which item was picked, so any item starts a
            // search.
            menu.Add("Search");
            base.OnCreateContextMenu(menu, vValue, menuInfo);
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            AdapterContextMenuInfo info = (AdapterContextMenuInfo)item.MenuInfo;
            // The menu position indexes curVisibleThings, so the search covers the folder behind
            // the long-pressed row; the up row stands for the folder above the one shown.
            string folder = curVisibleThings[info.Position];
            FindMusicFiles(String.Compare("../", folder) == 0 ? _directory.Parent.FullName : folder);
            return base.OnContextItemSelected(item);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Without this registration a long press on a row would not raise OnCreateContextMenu.
            RegisterForContextMenu(ListView);
            base.OnActivityCreated(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_music_search, container, false);

            txtSearchFound = view.FindViewById<TextView>(Resource.Id.txtSearchFound);
            txtSearchSkipped = view.FindViewById<TextView>(Resource.Id.txtSearchSkipped);
            cmdSearchFS = view.FindViewById<Button>(Resource.Id.cmdSearchFS);
            // Scans LastDir, the folder whose contents are currently shown.
            cmdSearchFS.Click += (sender, args) =>
            {
                FindMusicFiles(LastDir);
            };

            return view;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Starts with no rows; OnResume fills in the default roots.
            _adapter = new FileListAdapter(Activity, new string[] { });
            ListAdapter = _adapter;
            // The host activity must be MainActivity, otherwise this cast throws.
            myActivity = (MainActivity)Activity;
        }

        public override void OnListItemClick(ListView l, View v, int position, long id)
        {
            // A click navigates rather than searches: the value is "../", a default root path or a
            // subfolder's full path, and RefreshFilesList handles each.
            string fileName = curVisibleThings[position];
            RefreshFilesList(fileName);
            base.OnListItemClick(l, v, position, id);
        }

        /// <summary>
        /// Artist and album names are compared case-insensitively, song titles case-sensitively.
        /// Only the first artist with a matching name is checked, and the result is false as soon
        /// as that artist lacks the album. Example: "ABBA" matches a stored "abba", but "Waterloo"
        /// does not match "waterloo". A null album makes album.ToLower() throw once the artist
        /// matches; that is logged and false is returned.
        /// </summary>
        private bool isSongFound(string artist, string album, string song)
        {
            string aName;

            DataRow[] albums;
            DataRow[] songs;
            try
            {
                for (int i = 0; i < myActivity.AllArtists.Tables["Artist"].Rows.Count; i++)
                {
                    aName = myActivity.AllArtists.Tables["Artist"].Rows[i]["Name"].ToString().ToLower();
                    if (String.Compare(artist.ToLower(), aName) == 0)
                    {
                        albums = myActivity.AllArtists.Tables["Artist"].Rows[i].GetChildRows("Artist_Album");
                        for (int j = 0; j < albums.Length; j++)
                        {
                            aName = albums[j]["AlbumTitle"].ToString().ToLower();
                            if (String.Compare(album.ToLower(), aName) == 0)
                            {
                                songs = albums[j].GetChildRows("Album_Song");
                                for (int k = 0; k < songs.Length; k++)
                                {
                                    if (String.Compare(song, songs[k]["SongTitle"].ToString()) == 0)
                                        return true;
                                }
                                return false;
                            }
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": isSongFound : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first Artist row whose Name matches case-insensitively. It returns null when
        /// none matches or when an exception occurs, for example on a null artist.
        /// </summary>
        private DataRow DoesArtistExist(string artist)
        {
            string aName;
            try
            {
                for (int i = 0; i < myActivity.AllArtists.Tables["Artist"].Rows.Count; i++)
                {
                    aName = myActivity.AllArtists.Tables["Artist"].Rows[i]["Name"].ToString().ToLower();
                    if (String.Compare(artist.ToLower(), aName) == 0)
                        return myActivity.AllArtists.Tables["Artist"].Rows[i];
                }
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": DoesArtistExist : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the given rows, normally one artist's Artist_Album children, so the same
        /// album title under two artists gives two separate rows.
        /// </summary>
        private DataRow DoesAlbumExist(DataRow[] albums, string album)
        {
            string aName;
            try
            {
                for (int i = 0; i < albums.Length; i++)
                {
                    aName = albums[i]["AlbumTitle"].ToString().ToLower();
                    if (String.Compare(album.ToLower(), aName) == 0)
                        return albums[i];
                }
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": DoesAlbumExist : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
            return null;
        }

        /// <summary>
        /// Requires an exact, case-sensitive title match among the given Album_Song children.
        /// </summary>
        private bool DoesSongExist(DataRow[] songs, string song)
        {
            try
            {
                for (int i = 0; i < songs.Length; i++)
                {
                    if (String.Compare(song, songs[i]["SongTitle"].ToString()) == 0)
                        return true;
                }
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": DoesSongExist : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
            return false;
        }

        public override void OnResume()
        {
            base.OnResume();
            // A null directory shows the default root list again each time the fragment resumes.
            RefreshFilesList(null);
        }

        /// <summary>
        /// Picks the largest Album*.jpg in the song's folder, and on a tie keeps the first one
        /// found because the test is a strict greater-than. Example: AlbumArtSmall.jpg at 4 KB and
        /// AlbumArtLarge.jpg at 60 KB give AlbumArtLarge.jpg. If nothing matches, or every match is
        /// zero bytes, it falls back to AlbumArtSmall.jpg. The result is "" when the chosen file
        /// does not exist or an error occurs.
        /// </summary>
        public string GetAlbumArtPath(string songName)
        {
            try
            {
                string dirName = Path.GetDirectoryName(songName);
                string[] fileEntries = Directory.GetFiles(dirName, "Album*.jpg");
                long maxSize = 0;

                string retValue = dirName + "/AlbumArtSmall.jpg";
                int index = -1;
                for (int i = 0; i < fileEntries.Length; i++)
                {
                    FileInfo inf = new FileInfo(fileEntries[i]);
                    if (inf.Length > maxSize)
                    {
                        maxSize = inf.Length;
                        index = i;
                    }
                }
                if (index >= 0)
                    retValue = fileEntries[index];
                if (File.Exists(retValue))
                {
                    return retValue;
                }
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": GetAlbumArtPath : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
            return "";
        }

        /// <summary>
        /// All three fields must match the AllSongs row exactly and case-sensitively, unlike the
        /// case-insensitive artist and album matching in isSongFound.
        /// </summary>
        public bool IsExcluded(string artist, string album, string song)
        {
            try
            {
                for (int i = 0; i < myActivity.AllExcludedFiles.Tables["AllSongs"].Rows.Count; i++)
                {
                    if (String.Compare(artist, myActivity.AllExcludedFiles.Tables["AllSongs"].Rows[i]["ArtistName"].ToString()) == 0)
                    {
                        if (String.Compare(album, myActivity.AllExcludedFiles.Tables["AllSongs"].Rows[i]["AlbumName"].ToString()) == 0)
                        {
                            if (String.Compare(song, myActivity.AllExcludedFiles.Tables["AllSongs"].Rows[i]["SongName"].ToString()) == 0)
                                return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": IsExcluded : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on a worker task, so it touches views only through RunOnUiThread. Any exception
        /// ends processing for the rest of the list and skips the save at the end, leaving rows
        /// already added in memory.
        /// </summary>
        public void CheckSongs(string[] songList)
        {
            DataRow newArtist = null;
            DataRow newAlbum = null;
            DataRow newSong = null;
            object[] rowValues;
            try
            {
                for (int i = 0; i < songList.Length; i++)
                {
                    string songArtist;
                    string songTitle;
                    string songAlbum;
                    var metaData = new Android.Media.MediaMetadataRetriever();
                    songTitle = "";
                    songArtist = "";
                    songAlbum = "";

                    // The open stream's descriptor is the metadata source; the retriever and the
                    // stream are both released once the tags are read.
                    Java.IO.FileInputStream inputStream = new Java.IO.FileInputStream(songList[i]);
                    metaData.SetDataSource(inputStream.FD);
                    songTitle = metaData.ExtractMetadata(Android.Media.MetadataKey.Title);
                    songArtist = metaData.ExtractMetadata(Android.Media.MetadataKey.AlbumArtist);
                    // Prefers the album-artist tag and falls back to the track artist when it is
                    // missing or empty.
                    if (songArtist == null || songArtist.Length == 0)
                        songArtist = metaData.ExtractMetadata(Android.Media.MetadataKey.Artist);
                    songAlbum = metaData.ExtractMetadata(Android.Media.MetadataKey.Album);
                    metaData.Release();
                    inputStream.Close();

                    // Exclusion is checked first, and either check is enough to count the file as
                    // skipped without adding anything.
                    if (IsExcluded(songArtist, songAlbum, songTitle) || isSongFound(songArtist, songAlbum, songTitle))
                    {
                        songSkippedCnt++;
                        Activity.RunOnUiThread(() => { txtSearchSkipped.Text = songSkippedCnt.ToString(); });
                    }
                    else
                    {
                        newArtist = this.DoesArtistExist(songArtist);
                        if (newArtist == null)
                        {
                            // Rows.Add fills columns in table order, so this one-value array must
                            // match the Artist table's layout; the album and song arrays below
                            // follow the same rule.
                            rowValues = new object[1];
                            rowValues[0] = songArtist;
                            newArtist = myActivity.AllArtists.Tables["Artist"].Rows.Add(rowValues);
                        }
                        DataRow[] albums = null;
                        albums = newArtist.GetChildRows("Artist_Album");
                        // Songs with no album tag are grouped under one placeholder album for each
                        // artist, which is applied only after isSongFound has run.
                        if (songAlbum == null || songAlbum.Length == 0)
                            songAlbum = "No Album Exists";
                        newAlbum = this.DoesAlbumExist(albums, songAlbum);
                        // Computed for every new song even when the album already exists, because
                        // each Song row stores its own art path.
                        string albumArtPath = GetAlbumArtPath(songList[i]);
                        if (newAlbum == null)
                        {
                            rowValues = new object[2];
                            rowValues[0] = songAlbum;
                            rowValues[1] = albumArtPath;
                            newAlbum = myActivity.AllArtists.Tables["Album"].Rows.Add(rowValues);
                            // Linking through the relation lets GetChildRows("Artist_Album") find
                            // this album for later files in the same run.
                            newAlbum.SetParentRow(newArtist);
                        }
                        DataRow[] songs = null;
                        songs = newAlbum.GetChildRows("Album_Song");
                        // Catches repeats that isSongFound missed, such as songs filed under the
                        // placeholder album.
                        if (!DoesSongExist(songs, songTitle))
                        {
                            songFoundCnt++;
                            Activity.RunOnUiThread(() => { txtSearchFound.Text = songFoundCnt.ToString(); });

                            rowValues = new object[3];
                            rowValues[0] = songTitle;
                            rowValues[1] = songList[i];
                            rowValues[2] = albumArtPath;
                            newSong = myActivity.AllArtists.Tables["Song"].Rows.Add(rowValues);
                            newSong.SetParentRow(newAlbum);
                        }
                        else
                        {
                            songSkippedCnt++;
                            Activity.RunOnUiThread(() => { txtSearchSkipped.Text = songSkippedCnt.ToString(); });
                        }
                    }
                }
                // Saved once per list, so a search writes the DataSet twice, after the mp3 pass
                // and after the wma pass.
                myActivity.AllArtists.WriteXml(myActivity.aFile);
                myActivity.saveDataFiles();
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": CheckSongs : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
        }

        /// <summary>
        /// Directory enumeration happens on the calling thread; only the tag checks move to worker
        /// tasks. The mp3 pass finishes before the wma pass starts, and the code after each await
        /// resumes on the calling context, which shows the toast.
        /// </summary>
        public async void FindMusicFiles(string directory)
        {
            string[] mp3Files;
            string[] wmaFiles;
            // A search started while another one runs is dropped, so two searches never add rows
            // at once.
            if (searching)
                return;
            searching = true;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(directory);
                // Recurses through all subfolders; one unreadable subfolder throws here, and then
                // no songs are checked at all.
                mp3Files = System.IO.Directory.GetFiles(dir.FullName, "*.mp3", System.IO.SearchOption.AllDirectories);
                wmaFiles = System.IO.Directory.GetFiles(dir.FullName, "*.wma", System.IO.SearchOption.AllDirectories);
                songFoundCnt = 0;
                songSkippedCnt = 0;
                await Task.Run(() =>
                {
                    CheckSongs(mp3Files);
                });
                await Task.Run(() =>
                {
                    CheckSongs(wmaFiles);
                });
                Toast.MakeText(Activity, "Done Finding Songs", ToastLength.Long).Show();
                // The library is rebuilt only when at least one song was added, but LibraryUpdated
                // is always called once the passes finish without error.
                if (songFoundCnt > 0)
                    myActivity.updateMusicLibrary(true);
                myActivity.LibraryUpdated();
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": FindMusicFiles : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
            // Cleared after the catch so that a failed search does not block later ones.
            searching = false;
        }

        /// <summary>
        /// Builds the top-level list, which has no "../" row: display names come from
        /// defaultDirsNames and paths from defaultDirs. The second root appears only when its name
        /// is not the literal string "null". The caller passes an empty list.
        /// </summary>
        public void setDefaultDirs(IList<string> visibleThings)
        {
            try
            {
                curVisibleThings.Clear();
                visibleThings.Add(myActivity.defaultDirsNames[0]);
                curVisibleThings.Add(myActivity.defaultDirs[0]);
                if (String.Compare("null", myActivity.defaultDirsNames[1]) != 0)
                {
                    visibleThings.Add(myActivity.defaultDirsNames[1]);
                    curVisibleThings.Add(myActivity.defaultDirs[1]);

                }
                _adapter.AddDirectoryContents(visibleThings);
                ListView.RefreshDrawableState();
            }
            catch (Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": setDefaultDirs : " + ex.ToString() + "\n";
                    File.AppendAllText(myActivity.logFile, line);
                }
            }
        }

        /// <summary>
        /// A null directory shows the roots. "../" moves up from LastDir, and any other value is a
        /// default name or a path to open. LastDir and the lists change only after the access check
        /// succeeds.
        /// </summary>
        public void RefreshFilesList(string directory)
        {
            IList<string> visibleThings = new List<string>();

            if (directory == null)
            {
                this.setDefaultDirs(visibleThings);
                return;
            }
            else
            {
                string LookupDir;
                if (String.Compare("../", directory) == 0)
                {
                    // Going up from either root, whether it was stored by name or by path, returns
                    // to the root list instead of climbing into a parent folder.
                    if (String.Compare(myActivity.defaultDirsNames[0], LastDir) == 0 || String.Compare(myActivity.defaultDirsNames[1], LastDir) == 0)
                    {
                        this.setDefaultDirs(visibleThings);
                        return;
                    }
                    if (String.Compare(myActivity.defaultDirs[0], LastDir) == 0 || String.Compare(myActivity.defaultDirs[1], LastDir) == 0)
                    {
                        this.setDefaultDirs(visibleThings);
                        return;
                    }
                    // Drops the last character and then trims back to the previous '/'. Example:
                    // "/sdcard/Music/Rock" becomes "/sdcard/Music/", and "/a/b/" becomes "/a/".
                    // LastDir must contain a '/' before its final character.
                    LookupDir = LastDir.Substring(0, LastDir.Length - 1);
                    while (LookupDir[LookupDir.Length - 1] != '/')
                        LookupDir = LookupDir.Substring(0, LookupDir.Length - 1);
                }
                else
                    LookupDir = directory;
                DirectoryInfo dir;
                // A default root's display name is mapped to its real path; anything else is used
                // as a path.
                if (String.Compare(myActivity.defaultDirsNames[0], LookupDir) == 0)
                    dir = new DirectoryInfo(myActivity.defaultDirs[0]);
                else if (String.Compare(myActivity.defaultDirsNames[1], LookupDir) == 0)
                    dir = new DirectoryInfo(myActivity.defaultDirs[1]);
                else
                    dir = new DirectoryInfo(LookupDir);

                // This reads one visible entry to test access before the lists are cleared. If
                // access fails, the current listing and LastDir stay.
                try
                {
                    var inf = dir.GetFileSystemInfos().Where((item) => Helpers.IsVisible(item));
                    foreach (var item in inf)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Toast.MakeText(Activity, "Directory not accessible", ToastLength.Long).Show();
                    if (myActivity != null && myActivity.logFile != null)
                    {
                        string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": RefreshFilesList1 : " + ex.ToString() + "\n";
                        File.AppendAllText(myActivity.logFile, line);
                    }
                    return;
                }
                // Stored as LookupDir, which can be a display name, so a later "../" compares it
                // against both the root names and the root paths.
                LastDir = LookupDir;
                curVisibleThings.Clear();
                curVisibleThings.Add("../");
                visibleThings.Add("../");
                try
                {
                    var visibleFileSystemInfos = dir.GetFileSystemInfos().Where((item) => Helpers.IsVisible(item));
                    foreach (var item in visibleFileSystemInfos)
                    {
                        // Only subfolders are listed; files are never shown as rows.
                        if (Helpers.IsDirectory(item))
                        {
                            visibleThings.Add(item.Name);
                            curVisibleThings.Add(item.FullName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (myActivity != null && myActivity.logFile != null)
                    {
                        string line = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": RefreshFilesList2 : " + ex.ToString() + "\n";
                        File.AppendAllText(myActivity.logFile, line);
                    }
                    return;
                }
                // Updated only once the whole listing has succeeded.
                _directory = dir;
                _adapter.AddDirectoryContents(visibleThings);
                ListView.RefreshDrawableState();
            }
        }
    }
}
