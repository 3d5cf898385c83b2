/*
 * Runs the native program from fresh storage and checks its screens, the XML data files in the
 * app's files folder, and the copies and log file in the SMPBackup folder. StorageWithSongs lays
 * out four songs in three folders, one with a cover image, and StorageWithLibrary runs the search
 * sequence once so later runs start with music.xml and playlists.xml filled. Run wraps Phone.Run
 * for the native program and returns the screens as an array, element 0 being the start screen.
 * The last test calls MainActivity.CreateRandomArray directly instead of going through screens.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.renvetro.simplemusicplayer;
using Xunit;

namespace SimpleMusicPlayer.Tests
{
    /// <summary>
    /// The native program's jobs from the device's start, on a library found by a search of the
    /// Music folder: Song A (Artist X, First Album, with cover art), Song B and Song C (Artist Y,
    /// Second Album) and Song D (Artist Z, no album tag).
    /// </summary>
    public class NativeJobTests
    {
        /// <summary>
        /// The app's files folder under external/Android/data, where the xml and xsd data files
        /// live.
        /// </summary>
        internal static string FilesDir(string storage)
        {
            return Path.Combine(storage, "external", "Android", "data", Phone.Native, "files");
        }

        /// <summary>
        /// Folder that receives the log file and the copies of the data files.
        /// </summary>
        static string Backup(string storage)
        {
            return Path.Combine(storage, "external", "SMPBackup");
        }

        static string StorageWithSongs()
        {
            string storage = Phone.NewStorage();
            string music = Path.Combine(storage, "external", "Music");
            Songs.Write(Path.Combine(music, "First", "a.mp3"), "Song A", "Artist X", "First Album", 3);
            File.WriteAllText(Path.Combine(music, "First", "AlbumArtSmall.jpg"), "cover");
            Songs.Write(Path.Combine(music, "Second", "b.mp3"), "Song B", "Artist Y", "Second Album", 4);
            Songs.Write(Path.Combine(music, "Second", "c.mp3"), "Song C", "Artist Y", "Second Album", 5);
            Songs.Write(Path.Combine(music, "Loose", "d.mp3"), "Song D", "Artist Z", null, 3);
            return storage;
        }

        /// <summary>
        /// Opens Music Search, chooses Internal, holds Music to open its menu and picks Search.
        /// </summary>
        static readonly string[] SearchMusic = { "tap Music Search", "tap Internal", "hold Music", "tap Search" };

        internal static string StorageWithLibrary()
        {
            string storage = StorageWithSongs();
            // Screens from this search are dropped; only the data files it writes matter.
            Phone.Run(Phone.Native, storage, SearchMusic);
            return storage;
        }

        internal static string[] Run(string storage, params string[] commands)
        {
            return Phone.Run(Phone.Native, storage, commands).ToArray();
        }

        [Fact]
        public void StartSeedsTheDataFilesAndRestoresThemFromTheBackup()
        {
            string storage = Phone.NewStorage();
            string start = Run(storage)[0];

            Assert.Contains("Tabs: [Now Playing] | Music Library | Music Search", start);
            foreach (string name in new[] { "music", "playlists", "SavedState", "excluded" })
            {
                // Each of the four data files is seeded together with a matching .xsd.
                Assert.True(File.Exists(Path.Combine(FilesDir(storage), name + ".xml")), name);
                Assert.True(File.Exists(Path.Combine(FilesDir(storage), name + ".xsd")), name);
            }
            Assert.True(File.Exists(Path.Combine(Backup(storage), "logfile.txt")));

            // Puts a hand-written music.xml with one artist into the backup and copies the other
            // three files there; with music.xml deleted from the files folder, the next start
            // restores it from the backup, shown as artist Kept with 0 albums.
            File.WriteAllText(Path.Combine(Backup(storage), "music.xml"), "<MusicLibrary><Artist><Name>Kept</Name></Artist></MusicLibrary>");
            foreach (string name in new[] { "playlists", "SavedState", "excluded" })
            {
                File.Copy(Path.Combine(FilesDir(storage), name + ".xml"), Path.Combine(Backup(storage), name + ".xml"));
            }
            File.Delete(Path.Combine(FilesDir(storage), "music.xml"));
            string restored = Run(storage, "tap Music Library", "tap Artists")[2];
            Assert.Contains("Kept | 0 albums", restored);
        }

        [Fact]
        public void StartRestoresTheLastSavedSelection()
        {
            string storage = StorageWithLibrary();
            // Reads the song titles in playlists.xml order; SavedState then names the second as
            // the current song of All Songs with shuffle off.
            var titles = Regex.Matches(File.ReadAllText(Path.Combine(FilesDir(storage), "playlists.xml")), "<SongTitle>(.*)</SongTitle>")
                .Select(match => match.Groups[1].Value).ToList();
            File.WriteAllText(Path.Combine(FilesDir(storage), "SavedState.xml"),
                "<SavedState><CurState><Type>Playlist</Type><Name>All Songs</Name><Song>" + titles[1] + "</Song><Shuffle>false</Shuffle></CurState></SavedState>");
            var screens = Run(storage, "tap previous", "tap playpause");

            // Start shows the saved song, previous moves to the first, and playpause plays it; the
            // expected sound file is derived from the title, e.g. "Song A" loses its
            // five-character "Song " prefix and is lower-cased to "a.mp3".
            Assert.Contains("TextView lblSongTitle \"" + titles[1] + "\"", screens[0]);
            Assert.Contains("TextView lblSongTitle \"" + titles[0] + "\"", screens[1]);
            Assert.Contains("Sound: " + titles[0].Substring(5).ToLower() + ".mp3", screens[2]);
            string log = File.ReadAllText(Path.Combine(Backup(storage), "logfile.txt"));
            // Neither name may appear in the log, so these steps logged no error.
            Assert.DoesNotContain("PlayPlaylist", log);
            Assert.DoesNotContain("updatePreviousSong", log);
        }

        [Fact]
        public void SearchAddsTheSongsOfAFolderAndSkipsKnownOnes()
        {
            string storage = StorageWithSongs();
            var screens = Run(storage, SearchMusic);

            // screens[3] follows holding Music and shows its Search Options menu; screens[4]
            // follows Search, shows the toast and moves to the Music Library tab.
            Assert.Contains("Menu \"Search Options\": Search", screens[3]);
            Assert.Contains("Toast: Done Finding Songs", screens[4]);
            Assert.Contains("Tabs: Now Playing | [Music Library] | Music Search", screens[4]);
            Assert.Contains("Song D | Artist Z", screens[4]);
            string music = File.ReadAllText(Path.Combine(FilesDir(storage), "music.xml"));
            // Song D has no album tag and is stored under the album title No Album Exists; Song
            // A's album art is the AlbumArtSmall.jpg beside it.
            Assert.Contains("<AlbumTitle>No Album Exists</AlbumTitle>", music);
            Assert.Contains("First/AlbumArtSmall.jpg</AlbumArt>", music);
            // The search also creates the All Songs playlist.
            Assert.Contains("<Name>All Songs</Name>", File.ReadAllText(Path.Combine(FilesDir(storage), "playlists.xml")));

            // Searches Internal again, returns to Music Search, enters Music, goes up twice with
            // ../, then holds Internal, searches and returns to the search tab.
            var again = Run(storage, "tap Music Search", "tap Internal", "tap Search", "tap Music Search", "tap Music", "tap ../",
                "tap ../", "hold Internal", "tap Search", "tap Music Search");
            // All four songs are already known, so the repeat search counts them as skipped.
            Assert.Contains("TextView txtSearchSkipped \"4\"", again[4]);
            // One step up from Music the list shows a ../ entry followed by Music.
            Assert.Contains("  - ../\n  - Music\n", again[6]);
            Assert.Contains("TextView txtSearchFound \"0\"", again[10]);
            Assert.Contains("TextView txtSearchSkipped \"4\"", again[10]);
            // No FindMusicFiles error is logged here, unlike a search with no folder chosen.
            Assert.DoesNotContain("FindMusicFiles", File.ReadAllText(Path.Combine(Backup(storage), "logfile.txt")));
        }

        [Fact]
        public void LibraryListsHaveLetterHeadersAndExpand()
        {
            var screens = Run(StorageWithLibrary(), "tap Music Library", "tap Artists", "tap Artist Y", "tap - Second Album",
                "tap Artist Z", "tap Playlists", "tap All Songs", "tap Song A");

            // Songs and Artists lists put a letter header before the entries it starts, e.g. "S"
            // before Song A and "A" before Artist X.
            Assert.Contains("  - S\n  - Song A | Artist X", screens[1]);
            Assert.Contains("  - A\n  - Artist X | 1 album", screens[2]);
            // Tapping Artist Y expands it with Second Album indented under it, ahead of Artist Z.
            Assert.Contains("  - Artist Y | 1 album | ImageView imageOptions\n  -   - Second Album\n  - Artist Z", screens[3]);
            Assert.Contains("  - Second Album | Artist Y | ImageView imageOptions\n  -   - Song ", screens[4]);
            Assert.DoesNotContain("No Album Exists", screens[4]);
            // Tapping All Songs expands it with its songs; after tapping Song A the playlist row
            // is still there.
            Assert.Contains("  - All Songs |  | ImageView imageOptions\n  - Song", screens[7]);
            Assert.Contains("  - All Songs |  | ImageView imageOptions", screens[8]);

            // A second library: two songs titled Same by different artists, both on albums named
            // Gold, plus Song C on Second Album.
            string storage = Phone.NewStorage();
            Songs.Write(Path.Combine(storage, "external", "Music", "One", "a.mp3"), "Same", "Alpha", "Gold");
            Songs.Write(Path.Combine(storage, "external", "Music", "Two", "b.mp3"), "Same", "Beta", "Gold");
            Songs.Write(Path.Combine(storage, "external", "Music", "Two", "c.mp3"), "Song C", "Beta", "Second Album");
            string gold = Run(storage, SearchMusic.Concat(new[] { "tap Albums", "tap Gold" }).ToArray())[6];
            // Both Same songs show under the first Gold row, the second Gold row stays collapsed,
            // and Second Album follows under its own S header.
            Assert.Matches("  - Gold \\| \\w+ \\| ImageView imageOptions\n  -   - Same\n  -   - Same\n  - Gold \\| \\w+ \\| ImageView imageOptions\n  - S\n  - Second Album", gold);
        }

        [Fact]
        public void LibraryMenusPlayAddRenameAndRemove()
        {
            string storage = StorageWithLibrary();
            // Creates Road with Song A, renames it Trip, adds Spare from Trip's menu, removes Song
            // D, plays Song B, and finally renames Trip to the same name.
            var screens = Run(storage, "tap Music Library", "tap Song A/imageOptions", "tap Add to Playlist", "tap Create New",
                "type txtIDName Road", "tap OK", "tap Playlists", "tap Road/imageOptions", "tap Rename Playlist",
                "type txtIDName Trip", "tap OK", "tap Trip/imageOptions", "tap New Playlist", "type txtIDName Spare", "tap OK",
                "tap Playlists", "tap Songs", "tap Song D/imageOptions", "tap Remove Song", "tap Artists",
                "tap Songs", "tap Song B/imageOptions", "tap Play Song",
                "tap Music Library", "tap Playlists", "tap Trip/imageOptions", "tap Rename Playlist", "type txtIDName Trip", "tap OK");

            // screens[2] is Song A's options menu; screens[3] lists Create New above the existing
            // All Songs.
            Assert.Contains("Menu: Play Song | Add to Playlist | Remove Song", screens[2]);
            Assert.Contains("- Create New\n    - All Songs", screens[3]);
            Assert.Contains("Road |  | ImageView imageOptions", screens[7]);
            Assert.Contains("Trip |  |", screens[11]);
            Assert.DoesNotContain("Road", screens[11]);
            Assert.Contains("Spare |  |", screens[16]);
            // With its only song removed, Artist Z disappears from the Artists list and from
            // music.xml.
            Assert.DoesNotContain("Artist Z", screens[20]);
            Assert.Contains("Tabs: [Now Playing]", screens[23]);
            Assert.Contains("TextView lblSongTitle \"Song B\"", screens[23]);
            string playlists = File.ReadAllText(Path.Combine(FilesDir(storage), "playlists.xml"));
            // After the same-name rename Trip still holds Song A, and the backup copy of
            // playlists.xml matches the file in the files folder.
            Assert.Matches("<Name>Trip</Name>\\s*<Song>\\s*<SongTitle>Song A</SongTitle>", playlists);
            Assert.Equal(playlists, File.ReadAllText(Path.Combine(Backup(storage), "playlists.xml")));
            Assert.DoesNotContain("Artist Z", File.ReadAllText(Path.Combine(FilesDir(storage), "music.xml")));
        }

        [Fact]
        public void ErrorsGoToTheLogFileInTheBackupFolder()
        {
            string storage = Phone.NewStorage();
            // Search is started with no folder chosen.
            Run(storage, "tap Music Search", "tap Search");

            string log = File.ReadAllText(Path.Combine(Backup(storage), "logfile.txt"));
            // Each log entry carries the method name and the exception type.
            Assert.Contains(": FindMusicFiles : System.ArgumentNullException", log);
        }

        [Fact]
        public void RotatingRefreshesThePages()
        {
            // screens[4] follows rotate: the Music Library tab is kept and the Songs list with its
            // letter header is shown in place of the expanded playlist.
            var screens = Run(StorageWithLibrary(), "tap Music Library", "tap Playlists", "tap All Songs", "rotate");

            Assert.Contains("All Songs |  | ImageView imageOptions\n  - Song", screens[3]);
            Assert.Contains("Tabs: Now Playing | [Music Library] | Music Search", screens[4]);
            Assert.Contains("  - S\n  - Song A | Artist X", screens[4]);
        }

        [Fact]
        public void RandomOrderIsAPermutationAlsoPastAHundredSongs()
        {
            // CreateRandomArray writes its order into nowPlayingList, which is set here directly.
            var activity = new MainActivity { nowPlayingList = new ArrayList() };
            // Lengths 7, 100 and 250 cover sizes below, at and past a hundred.
            foreach (int length in new[] { 7, 100, 250 })
            {
                activity.CreateRandomArray(Enumerable.Range(0, length).ToArray());
                // Sorted, the result must equal 0 to length − 1, so each index appears exactly
                // once.
                Assert.Equal(Enumerable.Range(0, length), activity.nowPlayingList.Cast<int>().OrderBy(i => i));
            }
        }
    }
}
