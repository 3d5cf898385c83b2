/*
 * Drives the Forms program through tap, type and back commands on fresh storage, then checks both
 * the screen text and the playlist.xml the program saves. StorageWithSongs builds a Music folder
 * with three tagged mp3 files and one text file, and AddAlbum replays the picker steps that add
 * that Album folder to the current playlist. Several tests call Phone.Run or Phone.Last more than
 * once on the same storage, so each later run starts from what the earlier runs saved; this is how
 * edits, settings and the current playlist are checked across starts.
 */
using System.IO;
using Xunit;

namespace SimpleMusicPlayer.Tests
{
    /// <summary>
    /// The Forms program's jobs, each from the README's start on the stand-in device.
    /// </summary>
    public class FormsJobTests
    {
        /// <summary>
        /// Song B and Song C share Artist X's album but have Artist Y; notes.txt sits beside them
        /// so tests can check that only music files are picked up.
        /// </summary>
        static string StorageWithSongs()
        {
            string storage = Phone.NewStorage();
            string music = Path.Combine(storage, "external", "Music");
            Songs.Write(Path.Combine(music, "Album", "a.mp3"), "Song A", "Artist X", "Album 1");
            Songs.Write(Path.Combine(music, "Album", "b.mp3"), "Song B", "Artist Y", "Album 1");
            Songs.Write(Path.Combine(music, "Album", "c.mp3"), "Song C", "Artist Y", "Album 1");
            File.WriteAllText(Path.Combine(music, "Album", "notes.txt"), "not music");
            return storage;
        }

        /// <summary>
        /// Opens the picker, enters Music, switches on the Album folder and confirms with Add.
        /// </summary>
        static string AddAlbum(string storage)
        {
            return Phone.Last(Phone.Forms, storage, "tap add_button_1.png", "tap Music", "tap Album/Switch", "tap Add");
        }

        [Fact]
        public void StartShowsTheStandardPlaylistAndTheBanner()
        {
            string storage = Phone.NewStorage();
            // Element 0 of Phone.Run's result is the screen right after start, before any command.
            string screen = Phone.Run(Phone.Forms, storage)[0];

            Assert.Contains("Label \"standard\"", screen);
            Assert.Contains("AdView BANNER", screen);
            // Starting alone is enough for the standard playlist to be written into playlist.xml.
            Assert.Contains("<playlist name=\"standard\"", File.ReadAllText(Phone.FormsData(storage, "Documents/playlist.xml")));
        }

        [Fact]
        public void AddMusicAppendsThePickedSongsAndCancelAddsNothing()
        {
            string storage = StorageWithSongs();
            // Same steps as AddAlbum but ending in Cancel, which must leave Song A off the screen;
            // the confirmed run that follows is what adds the songs.
            string cancelled = Phone.Last(Phone.Forms, storage, "tap add_button_1.png", "tap Music", "tap Album/Switch", "tap Cancel");
            Assert.DoesNotContain("Song A", cancelled);

            string screen = AddAlbum(storage);

            // Title and artist appear as neighbouring labels on one row.
            Assert.Contains("Label \"Song A\" | Label \"Artist X\"", screen);
            Assert.Contains("Song C", screen);
            Assert.DoesNotContain("notes.txt", screen);
            string playlist = File.ReadAllText(Phone.FormsData(storage, "Documents/playlist.xml"));
            // Saved entries keep the song's file path, checked here by its Album/b.mp3 ending.
            Assert.Contains("Album/b.mp3</filepath>", playlist);
            Assert.DoesNotContain("notes.txt", playlist);
        }

        [Fact]
        public void OptionsEditTheListAndKeepTheSettings()
        {
            string storage = StorageWithSongs();
            AddAlbum(storage);

            // Song B is tapped first so it is the playing song; after the list edits the forward
            // button must land on Song C, which then follows it.
            string edited = Phone.Last(Phone.Forms, storage, "tap Song B", "tap setting_button", "tap Edit list",
                "tap Song C/up_button.png", "tap Song A/remove_button.png", "tap Song B/down_button.png", "tap Done", "tap forwardbutton.png");
            // Order is checked by the first index of each title in the screen text.
            Assert.True(edited.IndexOf("Song B") < edited.IndexOf("Song C"));
            Assert.DoesNotContain("Song A", edited);
            Assert.Equal("Label \"Song C\"", FormsPlaybackTests.Playing(edited));
            string playlist = File.ReadAllText(Phone.FormsData(storage, "Documents/playlist.xml"));
            Assert.True(playlist.IndexOf("Song B") < playlist.IndexOf("Song C"));

            // Toggling scrollSwitch in one run and reading the options in the next shows the
            // switch state is kept between starts, while animateSwitch stays on.
            Phone.Run(Phone.Forms, storage, "tap setting_button", "tap scrollSwitch");
            string options = Phone.Last(Phone.Forms, storage, "tap setting_button");
            Assert.Contains("scrollSwitch Switch off", options);
            Assert.Contains("animateSwitch Switch on", options);

            // Clear list empties both the screen and the saved file, which then holds no song
            // element.
            string cleared = Phone.Last(Phone.Forms, storage, "tap setting_button", "tap Clear list", "back");
            Assert.DoesNotContain("Song B", cleared);
            Assert.DoesNotContain("<song", File.ReadAllText(Phone.FormsData(storage, "Documents/playlist.xml")));
        }

        [Fact]
        public void APlaylistMadeCurrentComesBackAtTheNextStart()
        {
            string storage = Phone.NewStorage();
            // Creates Road trip in the Playlists dialog, selects it, makes it current with Change
            // and returns to the main page.
            string made = Phone.Last(Phone.Forms, storage, "tap setting_button", "tap Playlists",
                "type Entry Road trip", "tap add_button_1.png", "tap Road trip", "tap Change", "tap back_menu_button.png");
            Assert.Contains("Label \"Road trip\"", made);

            // Even after remove_button_1.png is tapped with Road trip selected, the next start
            // still shows Road trip, and the dialog still lists it as "* Road trip".
            string lists = Phone.Last(Phone.Forms, storage, "tap setting_button", "tap Playlists", "tap Road trip", "tap remove_button_1.png");
            Assert.Contains("Label \"Road trip\"", Phone.Run(Phone.Forms, storage)[0]);
            Assert.Contains("Dialog \"Playlists\"", lists);
            Assert.Contains("* Road trip", lists);
        }

        [Fact]
        public void AnImageButtonTapRaisesClickedAndCommandOnce()
        {
            string storage = Phone.NewStorage();
            // screens[1] follows the ShuffleBT tap and screens[5] follows the add_button_1.png tap
            // in the Playlists dialog.
            var screens = Phone.Run(Phone.Forms, storage, "tap ShuffleBT",
                "tap setting_button", "tap Playlists", "type Entry Mine", "tap add_button_1.png");

            // One tap swaps the plain shuffle button for its selected form, so a single toggle
            // took place.
            Assert.Contains("ShuffleBTSelected ImageButton shuffle_button_selected.png", screens[1]);
            Assert.DoesNotContain("ShuffleBT ImageButton", screens[1]);
            // Exactly one "- Mine" entry shows the playlist was added once.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screens[5], "- Mine"));
        }
    }
}
