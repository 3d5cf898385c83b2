using Xamarin.Forms;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Tools;

namespace SimpleMusicPlayer.Services
{
    /// <summary>
    /// Music player service. Plays music.
    /// </summary>
    public class MusicPlayerService
    {
        /// <summary>
        /// Volatile supports the double-checked lock in Instance.
        /// </summary>
        private static volatile MusicPlayerService instance;
        private static readonly object syncLock = new object();

        IFolderHelper _folderHelper;
        ISongCreator _songCreator;
        IMusicPlayer _musicPlayer;
        IXmlHandler _xmlHandler;
        ViewModelHelper _vmHelper;
        PlaylistHandler _playlistHandler;
        Playlist _currentPlaylist;

        MusicPlayerService()
        {
                
        }

        public static MusicPlayerService Instance {
            get {
                if (instance == null) {
                    lock (syncLock) {
                        if (instance == null) {
                            instance = new MusicPlayerService ();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the view model helper.
        /// </summary>
        /// <value>The view model helper.</value>
        public ViewModelHelper ViewModelHelper {
            get {
                if (_vmHelper == null) {
                    _vmHelper = new ViewModelHelper ();
                }
                return _vmHelper;
            }
        }

        /// <summary>
        /// Gets the folder helper.
        /// </summary>
        /// <value>The folder helper.</value>
        public IFolderHelper FolderHelper {
            get {
                if (_folderHelper == null) {
                    // Platform implementations are resolved lazily on first use; a missing
                    // registration leaves the field null and it is looked up again next call.
                    _folderHelper = DependencyService.Get<IFolderHelper>();
                }
                return _folderHelper;
            }
        }

        /// <summary>
        /// Gets the song creator.
        /// </summary>
        /// <value>The song creator.</value>
        public ISongCreator SongCreator {
            get {
                if (_songCreator == null) {
                    _songCreator = DependencyService.Get<ISongCreator>();
                }
                return _songCreator;
            }
        }

        /// <summary>
        /// Gets the music player.
        /// </summary>
        /// <value>The music player.</value>
        public IMusicPlayer MusicPlayer {
            get {
                if (_musicPlayer == null) {
                    _musicPlayer = DependencyService.Get<IMusicPlayer>();
                }
                return _musicPlayer;
            }
        }

        /// <summary>
        /// Gets the xml handler.
        /// </summary>
        /// <value>The xml handler.</value>
        public IXmlHandler XmlHandler {
            get {
                if (_xmlHandler == null) {
                    _xmlHandler = DependencyService.Get<IXmlHandler>();
                }
                return _xmlHandler;
            }
        }

        /// <summary>
        /// Gets the playlist handler.
        /// </summary>
        /// <value>The playlist handler.</value>
        public PlaylistHandler PlaylistHandler {
            get {
                if (_playlistHandler == null) {
                    // Lazy creation without a lock, so concurrent first calls may each build an
                    // instance.
                    _playlistHandler = new PlaylistHandler ();
                }
                return _playlistHandler;
            }
        }

        /// <summary>
        /// Property for the playlist. If null, reads from disk.
        /// </summary>
        /// <value>The currrentplaylist.</value>
        public Playlist CurrentPlaylist {
            get {
                if (_currentPlaylist == null) {
                    // First access loads from the stored path, or falls back to the standard
                    // playlist.
                    _currentPlaylist = GetStandardPlaylist ();
                }
                return _currentPlaylist;
            }
            set {
                _currentPlaylist = value;
            }
        }

        /// <summary>
        /// Gets the playlist.
        /// </summary>
        /// <returns>The playlist.</returns>
        Playlist GetStandardPlaylist()
        {
            IXmlHandler xmlHandler = this.XmlHandler;
            Playlist playlist;
            // The setting holds a playlist path; null means none has been saved.
            var playlistPath = Tools.SettingHandler.Instance.GetSettingValue(SettingHandler.playlistKey);
            if (playlistPath != null)
            {
                playlist = xmlHandler.FetchPlaylist(playlistPath);
                if(playlist == null)//If playlist not found, create playlist
                {
                    //playlist not found, remove the stored path
                    Tools.SettingHandler.Instance.SaveSettingValue(SettingHandler.playlistKey, null);
                    // The stale path is cleared above so later starts go straight to the standard
                    // playlist.
                    playlist = xmlHandler.GetStdPlaylist();
                }
            }
            else
            {
                playlist = xmlHandler.GetStdPlaylist();
            }

            return playlist;
          
        }


    }
}
