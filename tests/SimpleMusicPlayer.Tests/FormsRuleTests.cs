/*
 * Boots a device once in this process through BootedDevice, shared by the "booted" collection,
 * then exercises the Forms program's classes directly: the XML playlist handler, song creation
 * from folder items, the folder helper and the ImgButton renderer. The boot order in BootedDevice
 * has to come before MusicPlayerService.Instance and the registered renderers are used. Two tests
 * here instead run the program from fresh storage, checking the folder picker's navigation and how
 * deep picked folders are walked.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SimpleMusicPlayer.Controls;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Droid.DataModels;
using SimpleMusicPlayer.Droid.Helpers;
using SimpleMusicPlayer.Droid.Tools;
using SimpleMusicPlayer.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace SimpleMusicPlayer.Tests
{
    /// <summary>
    /// The Forms program's classes in this process, on a device booted once as MainActivity
    /// sets it up (Forms.Init with the app's registrations).
    /// </summary>
    public class BootedDevice
    {
        /// <summary>
        /// Forms.Init receives StandIn.Os.Application, so Boot must run first; App is constructed
        /// after Forms.Init and the instance itself is not kept.
        /// </summary>
        public BootedDevice()
        {
            Storage = Phone.NewStorage();
            StandIn.Os.Boot(Storage, typeof(SimpleMusicPlayer.Droid.MainActivity).Assembly);
            Forms.Init(StandIn.Os.Application, null);
            new App();
        }

        public string Storage { get; }
        /// <summary>
        /// Equals the path FolderHelper gives for the music folder, as
        /// FolderPathsComeFromTheDeviceStorage asserts.
        /// </summary>
        public string Music { get { return Path.Combine(Storage, "external", "Music"); } }
    }

    /// <summary>
    /// xUnit builds the BootedDevice fixture once and passes it to every class marked
    /// [Collection("booted")].
    /// </summary>
    [CollectionDefinition("booted")]
    public class BootedCollection : ICollectionFixture<BootedDevice>
    {
    }

    [Collection("booted")]
    public class FormsRuleTests
    {
        private readonly BootedDevice device;

        public FormsRuleTests(BootedDevice device)
        {
            this.device = device;
        }

        static Song NewSong(string path)
        {
            // The title is just the file name, which is what SavedTitles compares; the paths need
            // not exist.
            return new Song { FullFilePath = path, Title = Path.GetFileName(path) };
        }

        /// <summary>
        /// Reads the song titles of the first playlist element in the saved playlist.xml, in file
        /// order.
        /// </summary>
        string[] SavedTitles()
        {
            var document = XDocument.Load(Path.Combine(device.Storage, "data", Phone.Forms, "Documents", "playlist.xml"));
            return document.Root.Elements("playlist").First().Elements("song").Select(s => s.Element("title").Value).ToArray();
        }

        [Fact]
        public void XmlHandlerMovesIndexesAfterTakingTheSongOut()
        {
            var xml = MusicPlayerService.Instance.XmlHandler;
            Playlist current = MusicPlayerService.Instance.CurrentPlaylist;
            // Clears the current playlist first because the booted device is shared and other
            // tests may have saved songs into it.
            xml.ClearPlaylist(current.Name);
            Song a = NewSong("/a.mp3"), b = NewSong("/b.mp3"), c = NewSong("/c.mp3");
            xml.AddSongsToPlaylist(new[] { a, b, c });

            // Moving c to 0 gives c, a, b; moving it to 2 then gives a, b, c because the index
            // counts positions after c is taken out: a, b remain and index 2 is after b.
            xml.MoveSong(c, 0, current.Name);
            Assert.Equal(new[] { "c.mp3", "a.mp3", "b.mp3" }, SavedTitles());
            xml.MoveSong(c, 2, current.Name);
            Assert.Equal(new[] { "a.mp3", "b.mp3", "c.mp3" }, SavedTitles());
            xml.RemoveSongFromPlaylist(b, current.Name);
            Assert.Equal(new[] { "a.mp3", "c.mp3" }, SavedTitles());

            // The fetched playlist keeps each song's UniqueId; an unknown name gives null.
            Playlist fetched = xml.FetchPlaylist(current.Name);
            Assert.Equal(a.UniqueId, fetched.SongList[0].UniqueId);
            Assert.Null(xml.FetchPlaylist("no such list"));
            fetched.Dispose();
        }

        [Fact]
        public void SongCreatorKeepsMusicFilesAndFallsBackToTheFileName()
        {
            string tagged = Songs.Write(Path.Combine(device.Music, "creator", "tagged.mp3"), "Tagged", "Someone", "Record", 4);
            string bare = Songs.Write(Path.Combine(device.Music, "creator", "bare.mp3"), null, null);
            string upper = Songs.Write(Path.Combine(device.Music, "creator", "loud.MP3"), "Loud", null);
            File.WriteAllText(Path.Combine(device.Music, "creator", "notes.txt"), "text");
            // Wraps every file of the creator folder, including notes.txt, as an IFolderItem.
            var items = new DirectoryInfo(Path.Combine(device.Music, "creator")).GetFiles()
                .Select(f => (IFolderItem)new FolderItem(new Java.IO.File(f.FullName))).ToArray();

            // Sorted by FileName since directory order is not fixed.
            var songs = new SongCreator().CreateSongs(items).OrderBy(s => s.FileName).ToList();

            // Only bare.mp3 and tagged.mp3 come back; notes.txt and loud.MP3 give no song.
            Assert.Equal(new[] { "bare.mp3", "tagged.mp3" }, songs.Select(s => s.FileName));
            // Without tags the title falls back to the file name and the artist to an empty
            // string.
            Assert.Equal("bare.mp3", songs[0].Title);
            Assert.Equal("", songs[0].Artist);
            Assert.Equal("Someone", songs[1].Artist);
            Assert.Equal("Record", songs[1].Album);
            // The 4 s file gives a play length starting "0:0" and a Duration above 3000, so
            // Duration is in milliseconds.
            Assert.StartsWith("0:0", songs[1].PlayLength);
            Assert.True(songs[1].Duration > 3000);
            // A bare playlist element yields null rather than a Song.
            Assert.Null(new SongCreator().CreateNewSong(new XElement("playlist")));
        }

        [Fact]
        public void FolderPathsComeFromTheDeviceStorage()
        {
            var helper = new FolderHelper();
            // The SD folder is storage/sdcard, the music folder is storage/external/Music, and an
            // empty path gives null.
            Assert.Equal(Path.Combine(device.Storage, "sdcard"), helper.GetSDFolder().FullPath);
            Assert.Equal(device.Music, helper.GetMusicFolder().FullPath);
            Assert.Null(helper.GetFolderItem(""));

            var noDot = new FolderItem(new Java.IO.File(Path.Combine(device.Storage, "song")));
            // A name without a dot gives the whole name as FileType, and its content task's result
            // is null.
            Assert.Equal("song", noDot.FileType);
            Assert.Null(noDot.GetFolderContentAsync().Result);
            Assert.Equal(Path.Combine(device.Storage, "external"), helper.GetMusicFolder().GetParent().FullPath);
        }

        [Fact]
        public void AnImgButtonTapThroughItsRendererRaisesClickedAndCommandOnce()
        {
            int clicks = 0, commands = 0;
            var button = new ImgButton { Command = new Command(() => commands++) };
            button.Clicked += (sender, args) => clicks++;
            // Finds the renderer registered for ImgButton through the Forms registrar, which
            // Forms.Init filled for the booted device.
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(button);

            renderer.SetElement(button);
            // One native tap must raise Clicked once and run Command once.
            renderer.NativeView.Tap();

            Assert.Equal(1, clicks);
            Assert.Equal(1, commands);
        }

        [Fact]
        public void PickMusicWalksUpToTheTopLevelAndBackLeavesItThere()
        {
            string storage = Phone.NewStorage();
            string external = Path.Combine(storage, "external");
            Directory.CreateDirectory(Path.Combine(external, "Other"));
            // Screens follow: open picker, Top, Other, back, Go back, Music, Home, back.
            var screens = Phone.Run(Phone.Forms, storage, "tap add_button_1.png", "tap Top", "tap Other", "back", "tap Go back",
                "tap Music", "tap Home", "back");

            // Inside Other the label shows its full path, back goes up to external, and Go back
            // from there reaches the SD card level.
            Assert.Contains("Label \"" + Path.Combine(external, "Other") + "\"", screens[3]);
            Assert.Contains("Label \"" + external + "\"", screens[4]);
            Assert.Contains("Label \"SD card\"", screens[5]);
            // Home also leads to the SD card level, and back from there leaves the picker for the
            // main page with its searchButton.
            Assert.Contains("Label \"SD card\"", screens[7]);
            Assert.Contains("searchButton ImageButton", screens[8]);
        }

        [Fact]
        public void PickedFoldersAreWalkedElevenLevelsDeepForMusicOnly()
        {
            string storage = Phone.NewStorage();
            string folder = Path.Combine(storage, "external", "Music", "deep");
            // Writes level0 to level11, each one sub folder deeper than the last, so levelN sits N
            // folders below deep.
            for (int level = 0; level <= 11; level++)
            {
                Songs.Write(Path.Combine(folder, "level" + level + ".mp3"), "Level " + level, null);
                folder = Path.Combine(folder, "sub");
            }
            File.WriteAllText(Path.Combine(storage, "external", "Music", "deep", "notes.txt"), "text");

            string screen = Phone.Last(Phone.Forms, storage, "tap add_button_1.png", "tap Music", "tap deep/Switch", "tap Add");

            // Level 10 is added and Level 11 is not, so the walk covers the picked folder plus ten
            // levels below it; notes.txt is skipped.
            Assert.Contains("Label \"Level 10\"", screen);
            Assert.DoesNotContain("Level 11", screen);
            Assert.DoesNotContain("notes.txt", screen);
        }
    }
}
