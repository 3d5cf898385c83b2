/*
 * Checks playback in the Forms program through its screen text, and the Playlist rules directly on
 * Playlist objects. FormsPlaybackTests builds storage holding three songs, adds the whole Music
 * folder to the standard playlist in one run, then replays taps, waits, seeks, media keys, a
 * headphone unplug and audio focus changes, reading each resulting screen by index. Playing picks
 * out the last song-title label on a screen, which these tests read as the current song.
 * PlaylistRuleTests uses the device booted once for the "booted" collection and builds playlists
 * whose songs are written to disk unless their title starts with "missing".
 */
using System.IO;
using System.Linq;
using System.Reflection;
using SimpleMusicPlayer.DataModels;
using Xunit;

namespace SimpleMusicPlayer.Tests
{
    /// <summary>
    /// Playback in the Forms program from the device's start, with three songs in the standard
    /// playlist: Song A (3 s), Song B (4 s) and Song C (5 s).
    /// </summary>
    public class FormsPlaybackTests
    {
        /// <summary>
        /// Switching on the Music folder takes in the three songs of its Album subfolder; this
        /// run's screens are thrown away, only the saved playlist matters.
        /// </summary>
        static string StorageWithPlaylist()
        {
            string storage = Phone.NewStorage();
            string album = Path.Combine(storage, "external", "Music", "Album");
            Songs.Write(Path.Combine(album, "a.mp3"), "Song A", "Artist X", "Album 1", 3);
            Songs.Write(Path.Combine(album, "b.mp3"), "Song B", "Artist Y", "Album 2", 4);
            Songs.Write(Path.Combine(album, "c.mp3"), "Song C", "Artist Y", "Album 2", 5);
            Phone.Run(Phone.Forms, storage, "tap add_button_1.png", "tap Music/Switch", "tap Add");
            return storage;
        }

        /// <summary>
        /// Returns the last trimmed line starting with Label "Song; Enumerable.Last throws when a
        /// screen has no such line. FormsJobTests uses it too.
        /// </summary>
        internal static string Playing(string screen)
        {
            return screen.Split('\n').Select(line => line.Trim()).Where(line => line.StartsWith("Label \"Song")).Last();
        }

        [Fact]
        public void PlaybackControlsAndTheNextSongAfterOneEnds()
        {
            // screens[n] is the screen after the n-th command: play, wait 1.5 s, seek to 2500 ms,
            // pause, wait 2 s, play, wait 1 s, back, back, stop.
            var screens = Phone.Run(Phone.Forms, StorageWithPlaylist(), "tap playbutton6.png", "wait 1500",
                "seek mediaSeekBar 2500", "tap pausebutton3.png", "wait 2000", "tap playbutton6.png", "wait 1000",
                "tap backbutton.png", "tap backbutton.png", "tap stopbutton.png");

            Assert.Contains("ImageButton pausebutton3.png", screens[1]);
            // After a 1500 ms wait the elapsed label reads 0:01.
            Assert.Contains("Label \"0:01\"", screens[2]);
            Assert.Contains("Slider 2500/", screens[3]);
            Assert.Contains("ImageButton playbutton6.png", screens[4]);
            // Two seconds spent paused leave the slider at 2500, so paused time does not move it.
            Assert.Contains("Slider 2500/", screens[5]);
            // Playing resumes at 2.5 s into the 3 s Song A, so the 1 s wait runs past its end and
            // Song B starts by itself.
            Assert.Equal("Label \"Song B\"", Playing(screens[7]));
            // Back from Song B goes to Song A, and back again from Song A wraps round to Song C,
            // the last song.
            Assert.Equal("Label \"Song A\"", Playing(screens[8]));
            Assert.Equal("Label \"Song C\"", Playing(screens[9]));
            // After stop neither the pause button nor the notification remains.
            Assert.DoesNotContain("pausebutton3.png", screens[10]);
            Assert.DoesNotContain("Notification", screens[10]);
        }

        [Fact]
        public void ASongWhoseFileIsGoneIsMarkedAndSkipped()
        {
            string storage = StorageWithPlaylist();
            // The entry for Song B stays in the playlist while its file is gone.
            File.Delete(Path.Combine(storage, "external", "Music", "Album", "b.mp3"));

            // Forward from Song A meets the missing Song B, marks its row with SongBackgroundError
            // and plays Song C instead.
            string screen = Phone.Last(Phone.Forms, storage, "tap Song A", "tap forwardbutton.png");

            Assert.Contains("(SongBackgroundError) | Label \"Song B\"", screen);
            Assert.Equal("Label \"Song C\"", Playing(screen));
        }

        [Fact]
        public void ShuffleNeverPlaysTheSameSongTwiceInARow()
        {
            // Turns shuffle on, starts playback and presses forward eight times, so screens[2]
            // onward give nine played songs.
            var commands = new[] { "tap ShuffleBT", "tap playbutton6.png" }.Concat(Enumerable.Repeat("tap forwardbutton.png", 8)).ToArray();
            var screens = Phone.Run(Phone.Forms, StorageWithPlaylist(), commands);

            Assert.Contains("ShuffleBTSelected", screens[1]);
            var songs = screens.Skip(2).Select(Playing).ToList();
            // Each pair of neighbouring screens must show different songs.
            for (int i = 1; i < songs.Count; i++)
            {
                Assert.NotEqual(songs[i - 1], songs[i]);
            }
        }

        [Fact]
        public void ATapPlaysASongAndTheContextActionQueuesIt()
        {
            // hold on Song A opens its context menu, from which Play next queues it.
            var screens = Phone.Run(Phone.Forms, StorageWithPlaylist(), "tap Song B", "hold Song A", "tap Play next", "tap forwardbutton.png");

            Assert.Equal("Label \"Song B\"", Playing(screens[1]));
            Assert.Contains("Menu: Play next", screens[2]);
            // The queued song shows its queue number 1 beside its title; forward plays it next and
            // the number disappears.
            Assert.Contains("Label \"1\" | Label \"Song A\"", screens[3]);
            Assert.Equal("Label \"Song A\"", Playing(screens[4]));
            Assert.DoesNotContain("Label \"1\"", screens[4]);
        }

        [Fact]
        public void SearchListsMatchingSongsAndATapPlaysOne()
        {
            // Opens search, filters by "artist y", taps Song C to play it, then closes search with
            // search_button_selected, which brings the song list back.
            var screens = Phone.Run(Phone.Forms, StorageWithPlaylist(), "tap search_button", "type SearchBar artist y", "tap Song C", "tap search_button_selected");

            // The lower-case query still matches Artist Y's songs and leaves out Artist X's Song
            // A.
            Assert.Contains("SearchBar \"artist y\"", screens[2]);
            Assert.DoesNotContain("Song A", screens[2]);
            Assert.Contains("Song B", screens[2]);
            Assert.Equal("Label \"Song C\"", Playing(screens[3]));
            Assert.Contains("songList ListView", screens[4]);
            Assert.Contains("Song A", screens[4]);
        }

        [Fact]
        public void TheServiceNotificationKeysNoiseAndFocusControlPlayback()
        {
            // In order the screens follow: play, the notification's Pause, its Next, media key
            // play, key next, unplug, key playpause, focus loss, focus gain, focus duck, focus
            // gain, the notification's Dismiss.
            var screens = Phone.Run(Phone.Forms, StorageWithPlaylist(), "tap playbutton6.png", "tap Pause", "tap Next",
                "key play", "key next", "unplug", "key playpause", "focus loss", "focus gain", "focus duck", "focus gain", "tap Dismiss");

            // The notification names song, album and artist and offers Pause while playing; after
            // its Pause it offers Play.
            Assert.Contains("Notification: Song A | Album 1 | Artist X [Previous | Pause | Next | Dismiss]", screens[1]);
            Assert.Contains("[Previous | Play | Next | Dismiss]", screens[2]);
            Assert.Contains("Notification: Song B", screens[3]);
            // Key play resumes, key next moves to Song C, unplugging pauses and key playpause
            // resumes.
            Assert.Contains("ImageButton pausebutton3.png", screens[4]);
            Assert.Contains("Notification: Song C", screens[5]);
            Assert.Contains("ImageButton playbutton6.png", screens[6]);
            Assert.Contains("ImageButton pausebutton3.png", screens[7]);
            // Losing focus pauses; regaining it resumes at full volume, ducking lowers it to 20%,
            // and the next gain restores 100%.
            Assert.Contains("ImageButton playbutton6.png", screens[8]);
            Assert.Contains("Sound: c.mp3 at 100%", screens[9]);
            Assert.Contains("Sound: c.mp3 at 20%", screens[10]);
            Assert.Contains("Sound: c.mp3 at 100%", screens[11]);
            // Dismiss removes both the notification and the sound.
            Assert.DoesNotContain("Notification", screens[12]);
            Assert.DoesNotContain("Sound:", screens[12]);
        }

        [Fact]
        public void FocusLostWhilePausedDoesNotResumeAndNoiseWhilePausedChangesNothing()
        {
            // Screens follow play, pause, focus loss, focus gain, unplug and a 1 s wait.
            var screens = Phone.Run(Phone.Forms, StorageWithPlaylist(), "tap playbutton6.png", "tap pausebutton3.png",
                "focus loss", "focus gain", "unplug", "wait 1000");

            // Focus coming back does not resume a song that was paused before focus was lost.
            Assert.Contains("ImageButton playbutton6.png", screens[4]);
            Assert.Contains("ImageButton playbutton6.png", screens[6]);
            // Unplugging while paused changes nothing: still paused, and the elapsed time stays
            // 0:00 after a second.
            Assert.Contains("Label \"0:00\"", screens[6]);
        }
    }

    /// <summary>
    /// Shares one BootedDevice with FormsRuleTests through the "booted" collection, so xUnit
    /// creates it once and does not run these classes in parallel with each other.
    /// </summary>
    [Collection("booted")]
    public class PlaylistRuleTests
    {
        private readonly BootedDevice device;

        public PlaylistRuleTests(BootedDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Titles starting with "missing" get a path under Music with no file written; every other
        /// title is written as rules/&lt;title&gt;.mp3 and Songs.Write's return value is used as
        /// its path.
        /// </summary>
        Playlist NewPlaylist(params string[] titles)
        {
            var songs = titles.Select(title => new Song
            {
                Title = title,
                FullFilePath = title.StartsWith("missing") ? Path.Combine(device.Music, title)
                    : Songs.Write(Path.Combine(device.Music, "rules", title + ".mp3"), title, null),
            }).ToArray();
            return new Playlist(songs);
        }

        [Fact]
        public void NextAndPreviousWrapAround()
        {
            Playlist playlist = NewPlaylist("one", "two", "three");
            // With no song chosen yet, PreviousSong lands on the last song, and NextSong from
            // there wraps to the first.
            playlist.PreviousSong();
            Assert.Equal("three", playlist.GetCurrentSong().Title);
            playlist.NextSong();
            Assert.Equal("one", playlist.GetCurrentSong().Title);
            playlist.Dispose();
        }

        [Fact]
        public void FailingSongsAreSkippedUntilTheLastIndexFails()
        {
            Playlist playlist = NewPlaylist("one", "missing-two", "three", "missing-four");
            playlist.SetCurrentSong(playlist.SongList[0]);
            // Next from "one" skips missing-two, marks it with HasError and FileNotFound, and
            // stops at "three".
            playlist.NextSong();
            Assert.Equal("three", playlist.GetCurrentSong().Title);
            Assert.True(playlist.SongList[1].HasError);
            Assert.Equal(SongErrorState.FileNotFound, playlist.SongList[1].ErrorType);

            // From "three" the only later song is missing-four, at the last index, and it becomes
            // current even though its file is missing.
            playlist.NextSong();
            Assert.Equal("missing-four", playlist.GetCurrentSong().Title);
            playlist.Dispose();
        }

        [Fact]
        public void QueuedSongsComeFirstAndStopDropsTheQueue()
        {
            Playlist playlist = NewPlaylist("one", "two", "three");
            // Shuffle is on, yet queued songs still come first in queue order: three was queued
            // before one, so NextSong plays three and one moves up to queue number 1.
            playlist.Shuffle = true;
            playlist.SongList[2].Queue();
            playlist.SongList[0].Queue();
            playlist.NextSong();
            Assert.Equal("three", playlist.GetCurrentSong().Title);
            Assert.Equal(1, playlist.SongList[0].QueueNumber);

            // StopSong empties the queue and the current song; with shuffle off, PlaySong then
            // starts from the first song.
            playlist.StopSong();
            Assert.False(playlist.SongList[0].InQueue);
            Assert.Null(playlist.GetCurrentSong());
            playlist.Shuffle = false;
            playlist.PlaySong();
            Assert.Equal("one", playlist.GetCurrentSong().Title);
            playlist.Dispose();
        }
    }
}
