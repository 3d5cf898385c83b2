/*
 * Drives the native program through lists of commands and checks the screens it prints, along with
 * the XML files it writes to its storage, for playback, moving through lists, shuffle priorities,
 * removal from a playlist or the library, and the media buttons. Each device test starts from
 * NativeJobTests.StorageWithLibrary and reads screen i as the one printed after command i, with
 * screen 0 as the start screen. A later Run on the same storage starts the program again, so it
 * checks what was saved. Two tests skip the device and call MainActivity and NowPlaying directly
 * on data built by hand.
 */
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using com.renvetro.simplemusicplayer;
using com.renvetro.simplemusicplayer.Fragments;
using Xunit;

namespace SimpleMusicPlayer.Tests
{
    /// <summary>
    /// Now Playing, MediaPlayerService and the media buttons of the native program, on the library
    /// of NativeJobTests; Second Album holds Song B (4 s) and Song C (5 s).
    /// </summary>
    public class NativePlaybackTests
    {
        static string[] Run(string storage, params string[] commands)
        {
            return NativeJobTests.Run(storage, commands);
        }

        /// <summary>
        /// Compares whole lines, so two titles match only if the full lblSongTitle line matches;
        /// First throws if the screen has no such line.
        /// </summary>
        static string Title(string screen)
        {
            return Line(screen, "TextView lblSongTitle");
        }

        static string Line(string screen, string start)
        {
            return screen.Split('\n').First(line => line.StartsWith(start));
        }

        /// <summary>
        /// Four commands, so screens[4] is the first screen with the album playing and screens[5]
        /// follows the next command.
        /// </summary>
        static readonly string[] PlaySecondAlbum = { "tap Music Library", "tap Albums", "tap Second Album/imageOptions", "tap Play Album" };

        [Fact]
        public void NowPlayingShowsAndControlsTheSong()
        {
            string storage = NativeJobTests.StorageWithLibrary();
            // Commands 5 to 10 are: wait, pause, wait while paused, resume, seek to 2000 ms and
            // wait.
            var screens = Run(storage, "tap Music Library", "tap Albums", "tap First Album/imageOptions", "tap Play Album",
                "wait 1000", "tap playpause", "wait 1000", "tap playpause", "seek seekbar 2000", "wait 500");

            Assert.Contains("TextView lblSongTitle \"Song A\"", screens[4]);
            Assert.Contains("TextView songSubTitle \"Artist X\"", screens[4]);
            Assert.Contains("Sound: a.mp3 at 100%", screens[4]);
            Assert.Contains("ImageView cover AlbumArtSmall.jpg", screens[5]);
            // One second of playback shows as 0:01 and as 1000 on the seek bar.
            Assert.Contains("TextView position \"0:01\"", screens[5]);
            Assert.Contains("SeekBar seekbar 1000/", screens[5]);
            Assert.Contains("ToggleButton playpause off", screens[6]);
            // The program prints no Sound line while paused.
            Assert.DoesNotContain("Sound:", screens[7]);
            Assert.Contains("Sound: a.mp3", screens[8]);
            Assert.Contains("SeekBar seekbar 2000/", screens[9]);
        }

        [Fact]
        public void AListOrSongStartedWhileAnotherPlaysIsShownAndPlayedFromItsStart()
        {
            // The album is started a second time at screens 6 to 9 while it has been playing for a
            // second, then Song D is started from the Songs list at screen 14.
            var screens = Run(NativeJobTests.StorageWithLibrary(), PlaySecondAlbum.Concat(new[] { "wait 1000" }).Concat(PlaySecondAlbum)
                .Concat(new[] { "wait 1000", "tap Music Library", "tap Songs", "tap Song D/imageOptions", "tap Play Song" }).ToArray());

            Assert.Equal(Title(screens[4]), Title(screens[10]));
            // Screen 10 is one second after the second start, so 0:01 rather than 0:02 shows that
            // the song began again from its start.
            Assert.Contains("TextView position \"0:01\"", screens[10]);
            Assert.Equal(Line(screens[5], "Sound:"), Line(screens[10], "Sound:"));
            Assert.Contains("TextView lblSongTitle \"Song D\"", screens[14]);
            Assert.Contains("Sound: d.mp3", screens[14]);
        }

        [Fact]
        public void NextPreviousAndAFinishedSongGoOnThroughTheList()
        {
            // Second Album holds two songs, so the second next at screen 6 wraps back to the first
            // song, and previous at screen 7 wraps to the second.
            var screens = Run(NativeJobTests.StorageWithLibrary(), PlaySecondAlbum.Concat(new[] { "tap next", "tap next", "tap previous", "wait 6000" }).ToArray());

            string first = Title(screens[4]);
            string second = Title(screens[5]);
            Assert.NotEqual(first, second);
            Assert.Equal(first, Title(screens[6]));
            Assert.Equal(second, Title(screens[7]));
            // The 6000 ms wait outlasts either song (4 s or 5 s), so the song playing at screen 7
            // ends and the list moves on to the first song.
            Assert.Equal(first, Title(screens[8]));
        }

        [Fact]
        public void ShuffleIsSavedAndThePriorityButtonCyclesOnAShuffledPlaylist()
        {
            string storage = NativeJobTests.StorageWithLibrary();
            var screens = Run(storage, "tap Music Library", "tap Playlists", "tap All Songs/imageOptions", "tap Shuffle Playlist",
                "tap next", "tap cmdUpdatePri", "tap cmdUpdatePri");

            Assert.Contains("ToggleButton shuffle on", screens[4]);
            // Each tap of cmdUpdatePri raises the priority by one: 1 at screen 5, 2 at screen 6, 3
            // at screen 7.
            Assert.Contains("Button cmdUpdatePri \"Pri: 1\"", screens[5]);
            Assert.Contains("Button cmdUpdatePri \"Pri: 3\"", screens[7]);
            // The second part of a split on quotes is the title text between the first pair of
            // quotes.
            string title = Title(screens[7]).Split('"')[1];
            // The lazy match across newlines ties this title to the nearest Priority element after
            // it.
            Assert.Matches("<SongTitle>" + title + "</SongTitle>(.|\\n)*?<Priority>3</Priority>",
                File.ReadAllText(Path.Combine(NativeJobTests.FilesDir(storage), "playlists.xml")));

            // A run with no commands gives only the start screen, which shows whether shuffle and
            // the current song were kept.
            string restarted = Run(storage)[0];
            Assert.Contains("ToggleButton shuffle on", restarted);
            Assert.Contains(Title(screens[7]), restarted);
            Assert.Contains("ToggleButton shuffle off", Run(storage, "tap shuffle")[1]);
            Assert.Contains("<Shuffle>false</Shuffle>", File.ReadAllText(Path.Combine(NativeJobTests.FilesDir(storage), "SavedState.xml")));
        }

        [Fact]
        public void RemovingTheSongFromThePlaylistKeepsTheOthersInOrder()
        {
            string storage = NativeJobTests.StorageWithLibrary();
            // Song order is read from the screens: screen 4 is the song before the removed one
            // (screen 5), and screen 8 shows the song after it.
            var screens = Run(storage, "tap Music Library", "tap Playlists", "tap All Songs/imageOptions", "tap Play Playlist",
                "tap next", "tap cmdRemove", "tap Remove from playlist", "tap Yes", "tap next", "tap previous", "tap previous");

            Assert.Contains("Dialog:\n  TextView npRemoveDialogCurr", screens[6]);
            Assert.Contains("Dialog \"Are you sure?\": [Yes | No]", screens[7]);
            string removed = Title(screens[5]);
            string after = Title(screens[8]);
            Assert.NotEqual(removed, after);
            Assert.NotEqual(after, Title(screens[9]));
            // Next then previous returns to the song shown after the removal, and one more
            // previous reaches the song before the removed one, so the removed song is skipped
            // both ways.
            Assert.Equal(after, Title(screens[10]));
            Assert.Equal(Title(screens[4]), Title(screens[11]));
            string song = "<SongTitle>" + removed.Split('"')[1] + "</SongTitle>";
            Assert.DoesNotContain(song, File.ReadAllText(Path.Combine(NativeJobTests.FilesDir(storage), "playlists.xml")));
            // Removal from a playlist leaves the song in the library.
            Assert.Contains(song, File.ReadAllText(Path.Combine(NativeJobTests.FilesDir(storage), "music.xml")));

            storage = NativeJobTests.StorageWithLibrary();
            // Three nexts reach a later song in All Songs; after it is removed, screen 10 shows
            // the first song again and screen 11 the second.
            var last = Run(storage, "tap Music Library", "tap Playlists", "tap All Songs/imageOptions", "tap Play Playlist",
                "tap next", "tap next", "tap next", "tap cmdRemove", "tap Remove from playlist", "tap Yes", "tap next");
            Assert.Equal(Title(last[4]), Title(last[10]));
            Assert.Equal(Title(last[5]), Title(last[11]));
            // The log under external/SMPBackup must not name removeFromPlaylist after this
            // removal.
            Assert.DoesNotContain("removeFromPlaylist", File.ReadAllText(Path.Combine(storage, "external", "SMPBackup", "logfile.txt")));

            // Builds a playlist named Road that holds only Song A, plays it and removes that song.
            Run(storage, "tap Music Library", "tap Song A/imageOptions", "tap Add to Playlist", "tap Create New", "type txtIDName Road",
                "tap OK", "tap Playlists", "tap Road/imageOptions", "tap Play Playlist", "tap cmdRemove", "tap Remove from playlist", "tap Yes");
            // The Road entry stays in playlists.xml with no songs between its Name and its end
            // tag.
            Assert.Matches("<Name>Road</Name>\\s*</Playlist>", File.ReadAllText(Path.Combine(NativeJobTests.FilesDir(storage), "playlists.xml")));
        }

        [Fact]
        public void ASongRemovedFromTheLibraryIsExcludedFromLaterSearches()
        {
            string storage = NativeJobTests.StorageWithLibrary();
            // cmdRemove on Now Playing followed by Yes removes the current song from the library.
            var screens = Run(storage, PlaySecondAlbum.Concat(new[] { "tap cmdRemove", "tap Yes" }).ToArray());
            string removed = Title(screens[4]).Split('"')[1];

            Assert.Contains("<SongName>" + removed + "</SongName>", File.ReadAllText(Path.Combine(NativeJobTests.FilesDir(storage), "excluded.xml")));
            Assert.DoesNotContain("<SongTitle>" + removed + "</SongTitle>", File.ReadAllText(Path.Combine(NativeJobTests.FilesDir(storage), "music.xml")));
            // Runs a fresh internal search; screen 5 shows the count of files it skipped.
            var search = Run(storage, "tap Music Search", "tap Internal", "hold Music", "tap Search", "tap Music Search");
            Assert.Contains("TextView txtSearchSkipped \"4\"", search[5]);
        }

        [Fact]
        public void APlaylistShuffleHoldsEachSongOnceForEachPriorityLevel()
        {
            var activity = new MainActivity { nowPlayingList = new ArrayList(), nowPlayingIsPlaylist = true };
            var songs = new DataTable();
            songs.Columns.Add("SongTitle");
            songs.Columns.Add("Priority", typeof(int));
            songs.Rows.Add("A", 1);
            songs.Rows.Add("B", 3);
            songs.Rows.Add("C", 2);
            activity.nowPlayingSongs = songs.Select();
            var nowPlaying = new NowPlaying();
            // myActivity is private, so reflection sets it so that the fragment reads the activity
            // built here.
            typeof(NowPlaying).GetField("myActivity", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(nowPlaying, activity);

            nowPlaying.updateNowPlayingShuffleIndexList(true, "A");

            // Priorities 1, 3 and 2 put row 0 in the list once, row 1 three times and row 2 twice.
            Assert.Equal(new[] { 0, 1, 1, 1, 2, 2 }, activity.nowPlayingList.Cast<int>().OrderBy(i => i));
        }

        [Fact]
        public void ASongTitleTwiceInTheLibraryGivesTheCurrentAndTheNextSong()
        {
            var activity = new MainActivity { AllArtists = new DataSet(), curPlayingSong = "old.mp3" };
            DataTable songs = activity.AllArtists.Tables.Add("Song");
            songs.Columns.Add("SongTitle");
            songs.Columns.Add("Path");
            songs.Columns.Add("AlbumArt");
            songs.Rows.Add("Same", "alpha.mp3", "");
            songs.Rows.Add("Same", "beta.mp3", "");

            // Both rows match the title, so the first row gives the current path and the second
            // gives the next.
            activity.SetSongUrls("Same", "Same");

            // The current path from before the call moves to prevPlayingSong.
            Assert.Equal("old.mp3", activity.prevPlayingSong);
            Assert.Equal("alpha.mp3", activity.curPlayingSong);
            Assert.Equal("beta.mp3", activity.nextPlayingSong);
        }

        [Fact]
        public void TheNotificationAndTheMediaButtonsReachTheService()
        {
            // Screens 5 to 7 come from the notification buttons, screens 8 to 14 from media keys.
            var screens = Run(NativeJobTests.StorageWithLibrary(), PlaySecondAlbum.Concat(new[] { "tap Pause", "tap Play", "tap Next",
                "key pause", "key play", "key previous", "key next", "key headsethook", "key playpause", "key stop" }).ToArray());

            Assert.Contains("[Previous | Pause | Next]", screens[4]);
            Assert.Contains("[Previous | Play | Next]", screens[5]);
            Assert.Contains("Sound:", screens[6]);
            // Next on the notification changes the song at screen 7.
            Assert.NotEqual(Title(screens[6]), Title(screens[7]));
            Assert.DoesNotContain("Sound:", screens[8]);
            Assert.Contains("Sound:", screens[9]);
            // The previous key returns to the song of screen 6, and the next key then goes back to
            // the song of screen 7.
            Assert.Equal(Title(screens[6]), Title(screens[10]));
            Assert.Equal(Title(screens[7]), Title(screens[11]));
            // headsethook pauses the song and playpause resumes it at screen 13.
            Assert.DoesNotContain("Sound:", screens[12]);
            Assert.Contains("Sound:", screens[13]);
            // After the stop key the screen no longer shows a notification.
            Assert.DoesNotContain("Notification", screens[14]);
        }
    }
}
