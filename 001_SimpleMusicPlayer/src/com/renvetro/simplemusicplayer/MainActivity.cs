/*
 * Hosts a three-tab music player screen and holds the player state that its fragments read and
 * change. On start it asks for storage permission. Once permission is granted, setupData loads
 * four XML DataSets (library, playlists, saved state, excluded files) from the app's external
 * files folder. It restores them from an SMPBackup folder or copies them from bundled assets when
 * absent, then builds the ViewPager. Playback starts through PlayPlaylist, artistPlaylist or
 * albumPlaylist: these gather song rows, setupNowPlayingStuff builds a play order (shuffled by
 * CreateRandomArray when asked), and SetSongUrls resolves the current and next song paths. Many
 * methods catch every exception and append it to a log file once one has been set up.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Support.V4.View;
using Android.Graphics;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Android.Content.PM;
using System.Data;
using Android.Content.Res;
using com.renvetro.simplemusicplayer.Fragments;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace com.renvetro.simplemusicplayer
{
	/// <summary>
	/// SingleTop plus the Orientation and ScreenSize config changes mean a rotation calls
	/// OnConfigurationChanged instead of recreating the activity, so all the state held in these
	/// public fields survives turning the device. Preserve keeps the members from being stripped by
	/// the Xamarin linker.
	/// </summary>
	[Activity(Label = "SimpleMusicPlayer", Theme = "@style/Theme.DesignDemo", MainLauncher = true, Icon = "@drawable/icon",
             LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    [Preserve(AllMembers = true)]
    public class MainActivity : AppCompatActivity
	{
        public ViewPager viewpager;
        TabLayout tabLayout;
        /// <summary>
        /// Holds the pages in the order setupViewPager adds them; other methods index its fragments
        /// list directly, 0 as NowPlaying and 1 as MusicLibrary, so that order must not change.
        /// </summary>
        private Adapter myAdapter;

        /// <summary>
        /// Path and Java file for the library XML and its schema. AllArtists is read from them and
        /// provides the Artist and Song tables, with albums reached through the Artist_Album
        /// relation and songs through Album_Song.
        /// </summary>
        public string aFile;
        public string aSchema;
        public Java.IO.File musicSchema;
        public Java.IO.File musicFile;
        public DataSet AllArtists;

        /// <summary>
        /// Same pair for playlists; AllPlaylists has Playlist and Song tables, with a playlist's
        /// songs reached through the Playlist_Song relation.
        /// </summary>
        public string pFile;
        public string pSchema;
        public Java.IO.File pListSchema;
        public Java.IO.File pListFile;
        public DataSet AllPlaylists;

        /// <summary>
        /// SavedState's CurState table is used through row 0 only, holding Type, Name, Song and
        /// Shuffle of the last playback started; setupData adds that row when the file has none, so
        /// later code can index Rows[0] without a check.
        /// </summary>
        public string ssFile;
        public string ssSchema;
        public Java.IO.File stateSchema;
        public Java.IO.File stateFile;
        public DataSet SavedState;

        /// <summary>
        /// Same file, schema and DataSet pattern, for the excluded-files data.
        /// </summary>
        public string eFile;
        public string eSchema;
        public Java.IO.File exSchema;
        public Java.IO.File exFile;
        public DataSet AllExcludedFiles;

        /// <summary>
        /// Despite the names, these hold the Path and AlbumArt column values of library rows, not
        /// titles; SetSongUrls fills them and moves the old current pair into prev* first.
        /// </summary>
        public string curPlayingSong;
        public string curAlbumArt;
        /// <summary>
        /// Position in nowPlayingList, -1 before any playback; after setupNowPlayingStuff it points
        /// at the position after the current song, wrapping to 0 past the end.
        /// </summary>
        public int nowPlayingSongIndex = -1;
        public string nextPlayingSong;
        public string nextAlbumArt;
        public string prevPlayingSong;
        public string prevAlbumArt;

        /// <summary>
        /// Holds boxed int indexes into nowPlayingSongs in play order, so
        /// nowPlayingSongs[(int)nowPlayingList[p]] is the song at play position p; it is either
        /// 0..n-1 in order or a shuffle of them.
        /// </summary>
        public ArrayList nowPlayingList;   // list of random numbers
        /// <summary>
        /// Row index of the playlist (Playlist table) or artist (Artist table) that the current
        /// list came from, set through setupNowPlayingStuff's last argument.
        /// </summary>
        public int nowPlayingListIndex;
        /// <summary>
        /// Album index within the artist's albums for album playback, -1 for artist playback;
        /// PlayPlaylist leaves it unchanged.
        /// </summary>
        public int nowPlayingListSubIndex;
        public DataRow[] nowPlayingSongs;    // list of songs
        /// <summary>
        /// True only after PlayPlaylist; artistPlaylist and albumPlaylist set it false.
        /// </summary>
        public bool nowPlayingIsPlaylist;

        /// <summary>
        /// Stays null until getLogFile runs near the end of setupData, and is reset to null if that
        /// fails; every catch block checks it, so errors before then are not written anywhere.
        /// </summary>
        public string logFile = null;
        private readonly string[] PermissionsStorage = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
        const int RequestStorageId = 0;
        public string mlSelectedPlaylist = null;
        public int npRemoveType;
        /// <summary>
        /// Per-volume storage roots, cut from each external files path just before "Android"; slot
        /// 1 keeps the literal string "null" when the device reports one volume. defaultDirsNames
        /// labels the two slots.
        /// </summary>
        public string[] defaultDirs;
        public string[] defaultDirsNames;

        /// <summary>
        /// Builds the layout and finds the pager and tabs, but loads no data; everything else waits
        /// for the permission check.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.MainActivity);

            Window.AddFlags(WindowManagerFlags.Fullscreen);

            // Create your application here
            viewpager = FindViewById<ViewPager>(Resource.Id.viewpager);
            tabLayout = FindViewById<TabLayout>(Resource.Id.tabs);

            // checkPermissions is async void, so OnCreate returns before the user answers;
            // AllArtists, myAdapter, nowPlayingList and the rest stay null until setupData runs
            // after a grant.
            checkPermissions();
        }

        /// <summary>
        /// Called on rotation instead of a restart because of the activity's ConfigurationChanges;
        /// refreshes the pager so fragments redraw for the new size.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
                // Before setupData has created the adapter this throws, and the catch swallows it;
                // logFile is also still null then, so nothing is logged.
                viewpager.Adapter.NotifyDataSetChanged();
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": OnConfigurationChanged : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }

        /// <summary>
        /// Checks the storage permission, shows a rationale snackbar when Android says to, requests
        /// it, and calls setupData only when the final status is Granted; a denial just shows a
        /// toast and leaves the app without data.
        /// </summary>
        public async void checkPermissions()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        // The snackbar is not awaited; the request dialog follows straight away.
                        Snackbar.Make(viewpager, "Need access to external storage", Snackbar.LengthLong).SetText("Need access to external storage").Show();
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                    // The request's answer replaces the first status, so the single Granted check
                    // below covers both the already-granted and the just-granted paths.
                    status = results[Permission.Storage];
                    if (status != PermissionStatus.Granted)
                        Toast.MakeText(this, "Failure Permissions", ToastLength.Long).Show();
                }
                if (status == PermissionStatus.Granted)
                {
                    setupData();
                }
            }
            catch (Exception e)
            {
                // The toast always appears; an exception from setupData also lands here, since
                // setupData has no catch of its own.
                Toast.MakeText(this, "Permission fault: " + e.ToString(), ToastLength.Long).Show();
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": checkPermissions : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
            return;
        }
        /// <summary>
        /// Passes the system's answer to the permissions plugin so the awaited
        /// RequestPermissionsAsync in checkPermissions can complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Sets up the four data files in order (library, playlists, saved state, excluded), each
        /// as "copy if missing, then load schema and XML". It then sets up the log file, the pager
        /// and tabs, and refreshes the library view. It must run before any playback method, since
        /// it creates nowPlayingList and myAdapter.
        /// </summary>
        private void setupData()
        {
            string root;
            Java.IO.File[] externalPath = GetExternalFilesDirs(null);
            defaultDirsNames = new string[2];
            defaultDirsNames[0] = "Internal";
            defaultDirsNames[1] = "External";
            defaultDirs = new string[2];
            defaultDirs[1] = "null";
            // Example: "/storage/emulated/0/Android/data/app/files" gives defaultDirs[0] =
            // "/storage/emulated/0/"; a path without "Android" leaves its slot unset.
            for (int i = 0; i < externalPath.Length; i++)
            {
                string pString = externalPath[i].ToString();
                int aIndex = pString.IndexOf("Android");
                if (aIndex != -1)
                {
                    defaultDirs[i] = pString.Substring(0, aIndex);
                }
            }
            // All data and schema files live in the first volume's app files folder.
            root = externalPath[0].Path;

            aFile = root + "/music.xml";
            musicFile = new Java.IO.File(aFile);
            aSchema = root + "/music.xsd";
            musicSchema = new Java.IO.File(aSchema);
            // When the library file is missing, a backup made by saveDataFiles is preferred over
            // the bundled starter files.
            if (!musicFile.Exists())
            {
                string backupRoot = externalPath[0].Path;
                int loc = backupRoot.IndexOf("Android");
                // loc - 1 also drops the slash before "Android": "/storage/emulated/0/Android/..."
                // becomes "/storage/emulated/0", then "/storage/emulated/0/SMPBackup".
                backupRoot = backupRoot.Substring(0, loc - 1);
                backupRoot += "/SMPBackup";
                string aBackupFile = backupRoot + "/music.xml";
                musicFile = new Java.IO.File(aBackupFile);
                if (musicFile.Exists())
                {
                    // Only the backup music.xml is tested; the other three are copied as if
                    // present, and a missing one makes File.Copy throw out of setupData into
                    // checkPermissions' catch.
                    System.IO.File.Copy(aBackupFile, aFile, true);
                    // These locals shadow the pFile and ssFile fields, which are assigned for real
                    // further down.
                    string pBackupFile, pFile;
                    pFile = root + "/playlists.xml";
                    pBackupFile = backupRoot + "/playlists.xml";
                    System.IO.File.Copy(pBackupFile, pFile, true);
                    string ssBackupFile, ssFile;
                    ssFile = root + "/SavedState.xml";
                    ssBackupFile = backupRoot + "/SavedState.xml";
                    System.IO.File.Copy(ssBackupFile, ssFile, true);
                    string exBackupFile, exFile;
                    exFile = root + "/excluded.xml";
                    exBackupFile = backupRoot + "/excluded.xml";
                    System.IO.File.Copy(exBackupFile, exFile, true);
                }
                else
                {
                    // No backup either, so the starter library is copied from the app's assets.
                    using (System.IO.FileStream outStream = System.IO.File.Create(aFile))
                    using (System.IO.Stream assetStream = Assets.Open("music.xml"))
                    {
                        assetStream.CopyTo(outStream);
                        outStream.Close();
                        assetStream.Close();
                    }
                }
            }
            // Schemas are restored from assets on their own, whether or not the data file was
            // restored from backup.
            if (!musicSchema.Exists())
            {
                using (System.IO.FileStream outStream = System.IO.File.Create(aSchema))
                using (System.IO.Stream assetStream = Assets.Open("music.xsd"))
                {
                    assetStream.CopyTo(outStream);
                    outStream.Close();
                    assetStream.Close();
                }

            }
            // The schema is read first so tables, column types and relations like Artist_Album
            // exist before ReadXml fills them.
            AllArtists = new DataSet();
            AllArtists.ReadXmlSchema(aSchema);
            AllArtists.ReadXml(aFile);


            pFile = root + "/playlists.xml";
            pListFile = new Java.IO.File(pFile);
            pSchema = root + "/playlists.xsd";
            pListSchema = new Java.IO.File(pSchema);
            if (!pListFile.Exists())
            {
                using (System.IO.FileStream outStream = System.IO.File.Create(pFile))
                using (System.IO.Stream assetStream = Assets.Open("playlists.xml"))
                {
                    assetStream.CopyTo(outStream);
                    outStream.Close();
                    assetStream.Close();
                }
            }
            if (!pListSchema.Exists())
            {
                using (System.IO.FileStream outStream = System.IO.File.Create(pSchema))
                using (System.IO.Stream assetStream = Assets.Open("playlists.xsd"))
                {
                    assetStream.CopyTo(outStream);
                    outStream.Close();
                    assetStream.Close();
                }
            }
            AllPlaylists = new DataSet();
            AllPlaylists.ReadXmlSchema(pSchema);
            AllPlaylists.ReadXml(pFile);


            ssFile = root + "/SavedState.xml";
            stateFile = new Java.IO.File(ssFile);
            ssSchema = root + "/SavedState.xsd";
            stateSchema = new Java.IO.File(ssSchema);
            if (!stateFile.Exists())
            {
                using (System.IO.FileStream outStream = System.IO.File.Create(ssFile))
                using (System.IO.Stream assetStream = Assets.Open("SavedState.xml"))
                {
                    assetStream.CopyTo(outStream);
                    outStream.Close();
                    assetStream.Close();
                }
            }
            if (!stateSchema.Exists())
            {
                using (System.IO.FileStream outStream = System.IO.File.Create(ssSchema))
                using (System.IO.Stream assetStream = Assets.Open("SavedState.xsd"))
                {
                    assetStream.CopyTo(outStream);
                    outStream.Close();
                    assetStream.Close();
                }
            }
            SavedState = new DataSet();
            SavedState.ReadXmlSchema(ssSchema);
            SavedState.ReadXml(ssFile);
            // A fresh state file may have no row, and the play methods write to Rows[0]; this adds
            // one row, with "none" and false meaning nothing saved, and persists it.
            if (SavedState.Tables["CurState"].Rows.Count == 0)
            {
                object[] curData = {
                    "none",
                    "none",
                    "none",
                    false
                };
                SavedState.Tables["CurState"].Rows.Add(curData);
                SavedState.WriteXml(ssFile);
            }


            eFile = root + "/excluded.xml";
            exFile = new Java.IO.File(eFile);
            eSchema = root + "/excluded.xsd";
            exSchema = new Java.IO.File(eSchema);
            if (!exFile.Exists())
            {
                using (System.IO.FileStream outStream = System.IO.File.Create(eFile))
                using (System.IO.Stream assetStream = Assets.Open("excluded.xml"))
                {
                    assetStream.CopyTo(outStream);
                    outStream.Close();
                    assetStream.Close();
                }
            }
            if (!exSchema.Exists())
            {
                using (System.IO.FileStream outStream = System.IO.File.Create(eSchema))
                using (System.IO.Stream assetStream = Assets.Open("excluded.xsd"))
                {
                    assetStream.CopyTo(outStream);
                    outStream.Close();
                    assetStream.Close();
                }
            }
            AllExcludedFiles = new DataSet();
            AllExcludedFiles.ReadXmlSchema(eSchema);
            AllExcludedFiles.ReadXml(eFile);

            // The log goes to the same SMPBackup folder, computed the same way as the backup root
            // above.
            string backupRoot2 = externalPath[0].Path;
            int loc2 = backupRoot2.IndexOf("Android");
            backupRoot2 = backupRoot2.Substring(0, loc2 - 1);
            backupRoot2 += "/SMPBackup";
            getLogFile(backupRoot2);

            // The adapter is built once; a second run of setupData only refreshes the existing
            // pages.
            if (viewpager.Adapter == null)
            {
                setupViewPager(viewpager);
            }
            else
            {
                viewpager.Adapter.NotifyDataSetChanged();
            }
            tabLayout.SetupWithViewPager(viewpager);

            // Created here only, so setupNowPlayingStuff and CreateRandomArray need setupData to
            // have run.
            nowPlayingList = new ArrayList();

            // false skips rebuilding "All Songs" and only refreshes the pager and puts the library
            // tab in its song view.
            updateMusicLibrary(false);
        }

        /// <summary>
        /// Points logFile at logfile.txt in the given folder, creating the folder and an empty file
        /// when the file does not exist yet.
        /// </summary>
        public void getLogFile(string ext)
        {
            try
            {
                logFile = ext + "/logfile.txt";
                Java.IO.File file = new Java.IO.File(logFile);
                if (!file.Exists())
                {
                    Java.IO.File directory = new Java.IO.File(ext);
                    // Mkdirs creates any missing parent folders too.
                    if (directory.Exists() || directory.Mkdirs()) // directory exists or created
                    {
                        System.IO.File.Create(logFile).Close();
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                // On any failure logging is turned off by clearing logFile, which every catch
                // block checks.
                logFile = null;
                return;
            }
        }

        /// <summary>
        /// Copies the four data XML files (not the schemas) from the app folder into SMPBackup,
        /// overwriting, so setupData can restore them after the app's files are gone.
        /// </summary>
        public void saveDataFiles()
        {
            try
            {
                Java.IO.File[] externalPath = GetExternalFilesDirs(null);
                string root = externalPath[0].Path;

                aFile = root + "/music.xml";
                musicFile = new Java.IO.File(aFile);
                aSchema = root + "/music.xsd";
                musicSchema = new Java.IO.File(aSchema);
                // Nothing is backed up until the library file exists; without it the three other
                // copies are skipped too.
                if ( musicFile.Exists() )
                {
                    string backupRoot = externalPath[0].Path;
                    int loc = backupRoot.IndexOf("Android");
                    backupRoot = backupRoot.Substring(0, loc - 1);
                    backupRoot += "/SMPBackup";
                    Java.IO.File directory = new Java.IO.File(backupRoot);
                    // The copies run only when the backup folder exists or could be created.
                    if (directory.Exists() || directory.Mkdirs()) // directory exists or created
                    {
                        string aBackupFile = backupRoot + "/music.xml";
                        System.IO.File.Copy(aFile, aBackupFile, true);
                        string pBackupFile, pFile;
                        pFile = root + "/playlists.xml";
                        pBackupFile = backupRoot + "/playlists.xml";
                        System.IO.File.Copy(pFile, pBackupFile, true);
                        string ssBackupFile, ssFile;
                        ssFile = root + "/SavedState.xml";
                        ssBackupFile = backupRoot + "/SavedState.xml";
                        System.IO.File.Copy(ssFile, ssBackupFile, true);
                        string exBackupFile, exFile;
                        exFile = root + "/excluded.xml";
                        exBackupFile = backupRoot + "/excluded.xml";
                        System.IO.File.Copy(exFile, exBackupFile, true);
                    }
                }
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": saveDataFiles : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }

        /// <summary>
        /// Fills nowPlayingList with an order over nowPlayingSongs, finds the start position, and
        /// resolves current and next paths via SetSongUrls. It returns the play position of the
        /// current song, or -1 on an error. Callers must set nowPlayingSongs first, and the shuffle
        /// path relies on CreateRandomArray refilling the shared nowPlayingList.
        /// </summary>
        public int setupNowPlayingStuff(string item, bool shuffle, bool fromSavedState, string curSong, int i)
        {
            int nextIndex;
            try
            {
                int index1 = -1;
                nowPlayingList.Clear();
                if (!shuffle)
                {
                    for (int j = 0; j < nowPlayingSongs.Length; j++)
                    {
                        nowPlayingList.Add(j);
                    }
                }
                else
                {
                    // Builds 0..n-1 for CreateRandomArray, which clears nowPlayingList and refills
                    // it with the shuffled values.
                    int[] tmpAL = new int[nowPlayingSongs.Length];
                    for (int j = 0; j < nowPlayingSongs.Length; j++)
                    {
                        tmpAL[j] = j;
                    }
                    CreateRandomArray(tmpAL);
                }
                nowPlayingSongIndex = 0;
                // Without a saved state playback starts at position 0; with one, the first title
                // match sets the start, and no match also leaves 0.
                if (fromSavedState) // then need to find the index based upon curSong
                {
                    for (int j = 0; j < nowPlayingSongs.Length; j++)
                    {
                        if (string.Compare(curSong, nowPlayingSongs[j]["SongTitle"].ToString()) == 0)
                        {
                            if (shuffle)
                            {
                                // When shuffled, the song's row index j is looked up among the
                                // shuffled entries to get its play position.
                                for (int k = 0; k < nowPlayingList.Count; k++)
                                {
                                    if ((int)nowPlayingList[k] == j)
                                    {
                                        nowPlayingSongIndex = k;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                nowPlayingSongIndex = j;
                            }
                            break;
                        }
                    }
                }
                // Example: 3 songs in order, saved song at row 2: index1 = 2, the index becomes 3,
                // wraps to 0, so index2 = 0 and the next song is row 0; 2 is returned.
                index1 = nowPlayingSongIndex;
                nowPlayingSongIndex++;
                nextIndex = nowPlayingSongIndex;
                if (nowPlayingSongIndex >= nowPlayingSongs.Length)
                {
                    nowPlayingSongIndex = 0;
                }
                int index2 = nowPlayingSongIndex;
                // Titles are passed, not rows; SetSongUrls looks them up again by title in the
                // library's Song table.
                SetSongUrls(nowPlayingSongs[(int)nowPlayingList[index1]]["SongTitle"].ToString(), nowPlayingSongs[(int)nowPlayingList[index2]]["SongTitle"].ToString());
                nowPlayingListIndex = i;
                setShuffleButton(shuffle);
                // The return value is the current song's position, not the next one's; callers use
                // it to read the current row.
                nextIndex = index1;
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": setupNowPlayingStuff : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
                // Callers then index nowPlayingList with -1, which throws inside their own try and
                // is logged there.
                nextIndex = -1;
            }
            return nextIndex;
        }

        /// <summary>
        /// Finds the playlist by exact name and plays its songs. An empty playlist leaves the
        /// previous list as the play source. When fromSavedState is false it starts playback via
        /// setNowPlaying and records Type, Name, Song and Shuffle in CurState. When true it only
        /// fills the Now Playing labels and cover from curSong.
        /// </summary>
        public void PlayPlaylist(string item, bool shuffle, bool fromSavedState, string curSong)
        {
            try
            {
                for (int i = 0; i < AllPlaylists.Tables["Playlist"].Rows.Count; i++)
                {
                    if (string.Compare(item, AllPlaylists.Tables["Playlist"].Rows[i]["Name"].ToString()) == 0)
                    {
                        // Song rows come from the playlist's own Song table, in stored order.
                        nowPlayingSongs = AllPlaylists.Tables["Playlist"].Rows[i].GetChildRows("Playlist_Song");
                        if (nowPlayingSongs.Length == 0)
                        {
                            return; // if playlist is empty leave old song
                        }
                        nowPlayingIsPlaylist = true;
                        // i, the playlist's row index, becomes nowPlayingListIndex.
                        int nextIndex = setupNowPlayingStuff(item, shuffle, fromSavedState, curSong, i);
                        // Both branches break, so only the first playlist with the name is used;
                        // the saved-state branch shows curSong's artist and art without starting
                        // playback.
                        if (!fromSavedState)
                        {
                            setNowPlaying();
                            SavedState.Tables["CurState"].Rows[0]["Type"] = "Playlist";
                            SavedState.Tables["CurState"].Rows[0]["Name"] = item;
                            // nextIndex is the current song's play position, so the saved Song is
                            // the one now playing.
                            SavedState.Tables["CurState"].Rows[0]["Song"] = nowPlayingSongs[(int)nowPlayingList[nextIndex]]["SongTitle"].ToString();
                            SavedState.Tables["CurState"].Rows[0]["Shuffle"] = shuffle;
                            // Written at once so the state survives the app being closed.
                            SavedState.WriteXml(ssFile);
                            break;
                        }
                        else
                        {
                            ((NowPlaying)myAdapter.fragments[0]).lblSongTitle.Text = curSong;
                            ((NowPlaying)myAdapter.fragments[0]).subtitle.Text = nowPlayingSongs[(int)nowPlayingList[nextIndex]]["Artist"].ToString();
                            ((NowPlaying)myAdapter.fragments[0]).cover.SetImageBitmap(BitmapFactory.DecodeFile(nowPlayingSongs[(int)nowPlayingList[nextIndex]]["AlbumArt"].ToString()));
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": PlayPlaylist : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }
        /// <summary>
        /// Plays every song of the artist, album by album in stored order, by concatenating each
        /// album's songs. Saved-state handling and CurState writes match PlayPlaylist, with Type
        /// "Artist".
        /// </summary>
        public void artistPlaylist(string item, bool shuffle, bool fromSavedState, string curSong)
        {
            ArrayList songList;
            int artistIndex, i;
            DataRow[] rows, rows2;
            try
            {
                artistIndex = 0;
                for (int j = 0; j < AllArtists.Tables["Artist"].Rows.Count; j++)
                {
                    if (string.Compare(item, AllArtists.Tables["Artist"].Rows[j]["Name"].ToString()) == 0)
                    {
                        rows = AllArtists.Tables["Artist"].Rows[j].GetChildRows("Artist_Album");
                        songList = new ArrayList();
                        for (i = 0; i < rows.Length; i++)
                        {
                            // Songs come from the library DataSet here, not from a playlist.
                            rows2 = rows[i].GetChildRows("Album_Song");
                            for (int k = 0; k < rows2.Length; k++)
                            {
                                if (fromSavedState)
                                {
                                    if (string.Compare(curSong, rows2[k]["SongTitle"].ToString()) == 0)
                                    {
                                        // Records which album holds the saved song so its album
                                        // art can be shown; the last matching album wins, and 0 is
                                        // kept when nothing matches.
                                        artistIndex = i;
                                    }
                                }
                                songList.Add(rows2[k]);
                            }
                        }
                        // ArrayList.ToArray(typeof(DataRow)) gives an Object-typed array that is
                        // cast to DataRow[].
                        nowPlayingSongs = (DataRow[])songList.ToArray(typeof(DataRow));
                        if (nowPlayingSongs.Length == 0)
                        {
                            return; // if playlist is empty leave old song
                        }
                        nowPlayingIsPlaylist = false;
                        int nextIndex = setupNowPlayingStuff(item, shuffle, fromSavedState, curSong, j);
                        nowPlayingListSubIndex = -1; //for artist playlist we don't need to hold an index
                        if (!fromSavedState)
                        {
                            setNowPlaying();
                            SavedState.Tables["CurState"].Rows[0]["Type"] = "Artist";
                            SavedState.Tables["CurState"].Rows[0]["Name"] = item;
                            SavedState.Tables["CurState"].Rows[0]["Song"] = nowPlayingSongs[(int)nowPlayingList[nextIndex]]["SongTitle"].ToString();
                            SavedState.Tables["CurState"].Rows[0]["Shuffle"] = shuffle;
                            SavedState.WriteXml(ssFile);
                            break;
                        }
                        else
                        {
                            ((NowPlaying)myAdapter.fragments[0]).lblSongTitle.Text = curSong;
                            ((NowPlaying)myAdapter.fragments[0]).subtitle.Text = AllArtists.Tables["Artist"].Rows[j]["Name"].ToString();
                            ((NowPlaying)myAdapter.fragments[0]).cover.SetImageBitmap(BitmapFactory.DecodeFile(rows[artistIndex]["AlbumArt"].ToString()));
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": artistPlaylist : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }
        /// <summary>
        /// Finds an album by exact title under any artist and plays its songs. nowPlayingListIndex
        /// is the artist row and nowPlayingListSubIndex the album's position within it. CurState
        /// writes match PlayPlaylist with Type "Album"; the saved-state branch shows the owning
        /// artist's name and this album's art.
        /// </summary>
        public void albumPlaylist(string item, bool shuffle, bool fromSavedState, string curSong)
        {
            DataRow[] rows;
            try
            {
                for (int j = 0; j < AllArtists.Tables["Artist"].Rows.Count; j++)
                {
                    rows = AllArtists.Tables["Artist"].Rows[j].GetChildRows("Artist_Album");
                    for (int i = 0; i < rows.Length; i++)
                    {
                        if (string.Compare(item, rows[i]["AlbumTitle"].ToString()) == 0)
                        {
                            // Album order in the list is the Album_Song child order as stored.
                            nowPlayingSongs = rows[i].GetChildRows("Album_Song");
                            if (nowPlayingSongs.Length == 0)
                            {
                                return; // if playlist is empty leave old song
                            }
                            nowPlayingIsPlaylist = false;
                            int nextIndex = setupNowPlayingStuff(item, shuffle, fromSavedState, curSong, j);
                            nowPlayingListSubIndex = i; //for album playlist we need to hold an index
                            if (!fromSavedState)
                            {
                                setNowPlaying();
                                SavedState.Tables["CurState"].Rows[0]["Type"] = "Album";
                                SavedState.Tables["CurState"].Rows[0]["Name"] = item;
                                SavedState.Tables["CurState"].Rows[0]["Song"] = nowPlayingSongs[(int)nowPlayingList[nextIndex]]["SongTitle"].ToString();
                                SavedState.Tables["CurState"].Rows[0]["Shuffle"] = shuffle;
                                SavedState.WriteXml(ssFile);
                                break;
                            }
                            else
                            {
                                ((NowPlaying)myAdapter.fragments[0]).lblSongTitle.Text = curSong;
                                ((NowPlaying)myAdapter.fragments[0]).subtitle.Text = AllArtists.Tables["Artist"].Rows[j]["Name"].ToString();
                                ((NowPlaying)myAdapter.fragments[0]).cover.SetImageBitmap(BitmapFactory.DecodeFile(rows[i]["AlbumArt"].ToString()));
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": albumPlaylist : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }

        /// <summary>
        /// Adds the pages in the fixed order that the fragments[0] and fragments[1] casts elsewhere
        /// depend on, then attaches the adapter.
        /// </summary>
        private void setupViewPager(ViewPager viewPager)
        {
            myAdapter = new Adapter(SupportFragmentManager);
            myAdapter.AddFragment(new NowPlaying(), "Now Playing");
            myAdapter.AddFragment(new MusicLibrary(), "Music Library");
            myAdapter.AddFragment(new MusicSearch(), "Music Search");
            viewPager.Adapter = myAdapter;
            viewpager.Adapter.NotifyDataSetChanged();
            // Keeps one page on each side alive when swiping, so the Now Playing fragment's views
            // stay reachable from this class while the user is on the library tab.
            viewpager.OffscreenPageLimit = 1;
        }

        /// <summary>
        /// Mirrors the chosen shuffle mode on the Now Playing toggle; it needs the Now Playing
        /// fragment's view to exist.
        /// </summary>
        public void setShuffleButton(bool on)
        {
            if (on)
            {
                ((NowPlaying)myAdapter.fragments[0]).btnShuffle.Checked = true;
            }
            else
            {
                ((NowPlaying)myAdapter.fragments[0]).btnShuffle.Checked = false;
            }
        }

        /// <summary>
        /// Scans the library Song table by title. The first match sets the current song and a later
        /// row with the same title can only be the next song, so a one-song list never sets the
        /// next song. Without a second match the scan runs to the end and leaves next* values
        /// unchanged.
        /// </summary>
        public void SetSongUrls(string songTitle, string nextSong)
        {
            // Counts the current and next matches; the scan stops once both are found.
            int isSet = 0;
            bool curSet = false;

            try
            {
                for (int i = 0; i < AllArtists.Tables["Song"].Rows.Count; i++)
                {
                    if (!curSet && string.Compare(songTitle, AllArtists.Tables["Song"].Rows[i]["SongTitle"].ToString()) == 0)
                    {
                        curSet = true;
                        // prev* takes what was current before this call, so prevPlayingSong is the
                        // path that played before the new current song.
                        prevPlayingSong = curPlayingSong;
                        prevAlbumArt = curAlbumArt;
                        curPlayingSong = AllArtists.Tables["Song"].Rows[i]["Path"].ToString();
                        curAlbumArt = AllArtists.Tables["Song"].Rows[i]["AlbumArt"].ToString();
                        isSet++;
                        if (isSet >= 2)
                        {
                            break;
                        }
                    }
                    else if (string.Compare(nextSong, AllArtists.Tables["Song"].Rows[i]["SongTitle"].ToString()) == 0)
                    {
                        nextPlayingSong = AllArtists.Tables["Song"].Rows[i]["Path"].ToString();
                        nextAlbumArt = AllArtists.Tables["Song"].Rows[i]["AlbumArt"].ToString();
                        isSet++;
                        if (isSet >= 2)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": SetSongUrls : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }

        /// <summary>
        /// With true, rebuilds the "All Songs" playlist from the whole library and saves
        /// playlists.xml. In every case it refreshes the pager and switches the library tab to its
        /// song view.
        /// </summary>
        public void updateMusicLibrary(bool songListUpdated)
        {
            try
            {
                if (songListUpdated)
                {
                    for (int i = 0; i < AllPlaylists.Tables["Playlist"].Rows.Count; i++)
                    {
                        if (string.Compare("All Songs", AllPlaylists.Tables["Playlist"].Rows[i]["Name"].ToString()) == 0)
                        {
                            // Only the first playlist named "All Songs" is removed before the new
                            // one is added.
                            AllPlaylists.Tables["Playlist"].Rows[i].Delete();
                            break;
                        }
                    }
                    DataRow AllSongs;
                    object[] newPlaylist = {
                    "All Songs"
                    };
                    // The new row gets only its name; the other columns take their schema
                    // defaults.
                    AllSongs = AllPlaylists.Tables["Playlist"].Rows.Add(newPlaylist);
                    for (int i = 0; i < AllArtists.Tables["Artist"].Rows.Count; i++)
                    {
                        DataRow[] albums = AllArtists.Tables["Artist"].Rows[i].GetChildRows("Artist_Album");
                        foreach (DataRow album in albums)
                        {
                            DataRow[] songs = album.GetChildRows("Album_Song");
                            for (int j = 0; j < songs.Length; j++)
                            {
                                // Values go in the playlists Song table's column order: title,
                                // path, album art, artist name, then 1.
                                object[] newSongRow = {
                                songs[j]["SongTitle"].ToString(),
                                songs[j]["Path"].ToString(),
                                songs[j]["AlbumArt"].ToString(),
                                AllArtists.Tables["Artist"].Rows[i]["Name"].ToString(),
                                1
                            };
                                AllPlaylists.Tables["Song"].Rows.Add(newSongRow).SetParentRow(AllSongs);
                            }
                        }
                    }
                    // Only the playlists file is saved; the backup copy is left to saveDataFiles.
                    AllPlaylists.WriteXml(pFile);
                }
                // The library tab's state is set after the refresh, so it relies on fragments[1]
                // already existing.
                viewpager.Adapter.NotifyDataSetChanged();

                ((MusicLibrary)myAdapter.fragments[1]).CurrentState = MusicLibrary.SONG_STATE;
                ((MusicLibrary)myAdapter.fragments[1]).updateButtonColors();
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateMusicLibrary : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }

        /// <summary>
        /// Shuffles a in place with the Fisher–Yates method: for each length i from the end down to
        /// 2, it swaps a random slot in 0..i-1 into slot i-1. Example for 3 items: i = 3 picks k in
        /// 0..2 and swaps with a[2], then i = 2 picks k in 0..1 and swaps with a[1]. The same seed
        /// always gives the same order.
        /// </summary>
        public void randomizeArray(int[] a, long seed)
        {
            try
            {
                // The tick count is cut to int, keeping its low 32 bits.
                System.Random r = new System.Random((int)seed);
                for (int i = a.Length; i > 1; i--)
                {
                    int k = r.Next(i);
                    int tmp = a[k];
                    a[k] = a[i - 1];
                    a[i - 1] = tmp;
                }
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": randomizeArray : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }

        /// <summary>
        /// Refills the shared nowPlayingList with a shuffle of tmpAL. Under 100 items it is one
        /// shuffle. Larger lists are split into chunks of up to 100, each chunk is shuffled on its
        /// own, and the chunks are interleaved, taking item k of each chunk in turn.
        /// </summary>
        public void CreateRandomArray(int[] tmpAL)
        {
            try
            {
                long seed = System.DateTime.Now.Ticks;
                nowPlayingList.Clear();
                if (tmpAL.Length < 100)
                {
                    randomizeArray(tmpAL, seed);
                    for (int z = 0; z < tmpAL.Length; z++)
                    {
                        nowPlayingList.Add(tmpAL[z]);
                    }
                }
                else
                {
                    // Example: 250 items give 2 full chunks and leftover 50, so 3 chunks of 100,
                    // 100 and 50; 200 items give 2 chunks with leftover set to 100, so the last
                    // chunk is full size.
                    int arrays = tmpAL.Length / 100;
                    int leftover = tmpAL.Length % 100;
                    if (leftover > 0)
                        arrays++;
                    else
                        leftover = 100;
                    int[][] jArr = new int[arrays][];

                    for (int z = 0; z < arrays; z++)
                    {
                        int size = 100;
                        if (z == (arrays - 1))
                        {
                            size = leftover;
                        }
                        jArr[z] = new int[size];
                        System.Array.Copy(tmpAL, z * 100, jArr[z], 0, size);

                        // Each chunk gets a fresh seed from the clock.
                        seed = System.DateTime.Now.Ticks;
                        randomizeArray(jArr[z], seed);
                    }

                    // Interleave: position k of chunk 0, of chunk 1, and so on; for 250 items the
                    // order begins jArr[0][0], jArr[1][0], jArr[2][0], jArr[0][1].
                    for (int k = 0; k < 100; k++)
                    {
                        for (int j = 0; j < arrays; j++)
                        {
                            // The short last chunk runs out at k = leftover; as it is the last
                            // inner step, the break only skips that chunk for the rest of the
                            // rounds.
                            if ((j == (arrays - 1)) && (k >= leftover))
                            {
                                break;
                            }
                            else
                            {
                                nowPlayingList.Add(jArr[j][k]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": CreateRandomArray : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }

        /// <summary>
        /// Switches to the Music Library tab with animation.
        /// </summary>
        public void LibraryUpdated()
        {
            viewpager.SetCurrentItem(1, true);
        }

        /// <summary>
        /// Tells the Now Playing fragment to play the newly set current song and switches to its
        /// tab; callers must run SetSongUrls (through setupNowPlayingStuff) first so it has the
        /// current song's path.
        /// </summary>
        public void setNowPlaying()
        {
            ((NowPlaying)myAdapter.fragments[0]).PlayNewSong();
            viewpager.SetCurrentItem(0, true);
        }

        /// <summary>
        /// Returns the playlist names shifted by one behind a leading "Create New" entry, or null
        /// on an error. Example: playlists "A" and "B" give ["Create New", "A", "B"], so a picked
        /// index i &gt; 0 maps to playlist row i - 1.
        /// </summary>
        public string[] getPlaylistNames()
        {
            try
            {
                string[] playlistNames = new string[AllPlaylists.Tables["Playlist"].Rows.Count + 1];
                playlistNames[0] = "Create New";
                for (int i = 1; i <= AllPlaylists.Tables["Playlist"].Rows.Count; i++)
                {
                    playlistNames[i] = AllPlaylists.Tables["Playlist"].Rows[i - 1]["Name"].ToString();
                }
                return playlistNames;
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": getPlaylistNames : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a playlist row with just the name, saves playlists.xml, refreshes the backup, and
        /// marks the new playlist as selected for the library tab.
        /// </summary>
        public void createNewPlaylist(string name)
        {
            try
            {
                object[] newItem = { name };
                ((DataTable)AllPlaylists.Tables["Playlist"]).Rows.Add(newItem);
                AllPlaylists.WriteXml(pFile);
                // Runs after WriteXml so the backup copy already contains the new playlist.
                saveDataFiles();
                mlSelectedPlaylist = name;
                viewpager.Adapter.NotifyDataSetChanged();
            }
            catch (Exception e)
            {
                if (logFile != null)
                {
                    string sString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": createNewPlaylist : " + e.ToString() + "\n";
                    System.IO.File.AppendAllText(logFile, sString);
                }
            }
        }
    }
}
