/*
 * Ties MainPage to the service's current Playlist. SetPlaylist subscribes to PlaylistChanged,
 * builds a SongListViewModel and shows the current song and state. Playlist_PlaylistChanged then
 * keeps the title, times, slider and play button in step. While the playlist plays, a 500 ms timer
 * copies its position to the slider through ShowPosition, which sets the field directly, so the
 * seek in the SeekBarValue setter runs only for other values. The player commands go through Run,
 * and SetPageStatus swaps in a playlist made current elsewhere.
 */
using System;
using System.Windows.Input;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;
using SimpleMusicPlayer.Tools;
using Xamarin.Forms;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// MainPage's playlist, the current song and the player controls.
    /// </summary>
    public class MainPageViewModel : BaseViewModel
    {
        private Playlist playlist;
        private bool pageOnScreen;
        private bool timerRunning;

        public MainPageViewModel()
        {
            SearchListVM = new SearchListViewModel();

            // Each lambda reads the playlist field only when it runs, so the commands follow a
            // playlist swapped in later by SetPlaylist.
            PlayCommand = new Command(() => Run(() => playlist.PlaySong()));
            PauseCommand = new Command(() => Run(() => playlist.PauseSong()));
            StopCommand = new Command(() => Run(() => playlist.StopSong()));
            NextCommand = new Command(() => Run(() => playlist.NextSong()));
            PreviousCommand = new Command(() => Run(() => playlist.PreviousSong()));

            SetPlaylist(MusicPlayerService.Instance.CurrentPlaylist);
        }

        #region Bindings
        public SongListViewModel PlaylistVM { get; private set; }
        public SearchListViewModel SearchListVM { get; private set; }

        public string PlaylistName { get { return playlist.Name; } }

        private string _currentSongTitle = "";
        public string CurrentSongTitle
        {
            get { return _currentSongTitle; }
            set { _currentSongTitle = value; OnPropertyChanged(); }
        }

        private string _songPlayedTime = FormatTime(0);
        public string SongPlayedTime
        {
            get { return _songPlayedTime; }
            set { _songPlayedTime = value; OnPropertyChanged(); }
        }

        private string _songPlayLength = FormatTime(0);
        public string SongPlayLength
        {
            get { return _songPlayLength; }
            set { _songPlayLength = value; OnPropertyChanged(); }
        }

        // The slider's maximum must stay above its minimum of 0.
        private double _seekBarMaxValue = 1;
        public double SeekBarMaxValue
        {
            get { return _seekBarMaxValue; }
            // For example, a song with a Duration of 0, or no song at all, gives a maximum of 1.
            set { _seekBarMaxValue = Math.Max(value, 1); OnPropertyChanged(); }
        }

        /// <summary>
        /// A value other than the one the timer last showed comes from the user's drag and seeks.
        /// </summary>
        private double _seekBarValue;
        public double SeekBarValue
        {
            get { return _seekBarValue; }
            set
            {
                if (_seekBarValue == value)
                {
                    return;
                }
                _seekBarValue = value;
                // The slider works in milliseconds, the same unit as Duration and
                // GetCurrentPosition, and the value is truncated to an int for SkipTo.
                playlist.SkipTo((int)value);
                SongPlayedTime = FormatTime(value);
            }
        }

        private bool _isPlaying;
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                _isPlaying = value;
                OnPropertyChanged();
                // ShowPlayBtn is derived from _isPlaying, so its change is raised here too.
                OnPropertyChanged(nameof(ShowPlayBtn));
            }
        }

        public bool ShowPlayBtn { get { return !_isPlaying; } }

        public bool Shuffle
        {
            get { return playlist.Shuffle; }
            set { playlist.Shuffle = value; }
        }

        public ICommand PlayCommand { get; private set; }
        public ICommand PauseCommand { get; private set; }
        public ICommand StopCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand PreviousCommand { get; private set; }
        #endregion

        /// <summary>
        /// Playlist marks a song that can't play itself, so its exception needs no more handling.
        /// </summary>
        private void Run(Action playlistCall)
        {
            try
            {
                playlistCall();
            }
            catch (Exception)
            {
            }
        }

        private void SetPlaylist(Playlist newPlaylist)
        {
            if (playlist != null)
            {
                // Shuffle carries over from the old playlist to the new one. The old
                // SongListViewModel stops listening before a new one replaces it.
                newPlaylist.Shuffle = playlist.Shuffle;
                PlaylistVM.RemoveListener();
            }

            playlist = newPlaylist;
            playlist.PlaylistChanged += Playlist_PlaylistChanged;
            // SongListViewModel reads the service's current playlist, not newPlaylist. Both
            // callers pass that same playlist, so the two agree.
            PlaylistVM = new SongListViewModel();
            // The search results belonged to the old playlist, so they are disposed and cleared.
            SearchListVM.Clear();

            OnPropertyChanged(nameof(PlaylistVM));
            OnPropertyChanged(nameof(PlaylistName));
            // A page made while the playlist plays, after a rotation say, shows it playing.
            ShowSong(playlist.GetCurrentSong());
            IsPlaying = playlist.GetPlaylistState() == PlaylistState.Playing;
            if (IsPlaying)
            {
                // StartTimer returns at once when a timer is already running.
                StartTimer();
            }
        }

        private void Playlist_PlaylistChanged(PlaylistState state, EventArgs args)
        {
            switch (state)
            {
                case PlaylistState.NewSong:
                    Song song = playlist.GetCurrentSong();
                    ShowSong(song);
                    // pageOnScreen comes from SetPageStatus, so the list scrolls only while
                    // MainPage is shown and the setting is on.
                    if (pageOnScreen && SettingHandler.Instance.ScrollToCurrent)
                    {
                        MainPage.Current.MoveToCurrent(PlaylistVM.FindViewModel(song));
                    }
                    break;
                case PlaylistState.Playing:
                    IsPlaying = true;
                    // The timer may have ended on a tick after a pause, so Playing starts it
                    // again.
                    StartTimer();
                    break;
                case PlaylistState.Pause:
                    IsPlaying = false;
                    break;
                case PlaylistState.Stop:
                    IsPlaying = false;
                    // Stop empties the song display. The timer ends on its next tick because
                    // IsPlaying is now false.
                    ShowSong(null);
                    break;
            }
        }

        private void ShowSong(Song song)
        {
            CurrentSongTitle = song == null ? "" : song.Title;
            SongPlayLength = song == null ? FormatTime(0) : song.PlayLength;
            // The position goes first, so a shorter slider has nothing to clip and seek.
            ShowPosition(0);
            SeekBarMaxValue = song == null ? 1 : song.Duration;
        }

        private void ShowPosition(int msec)
        {
            // The clamp keeps the slider within range. For example, a position of 185000 with a
            // maximum of 180000 puts the slider at 180000, while the text still reads 3:05.
            _seekBarValue = Math.Min(msec, _seekBarMaxValue);
            OnPropertyChanged(nameof(SeekBarValue));
            SongPlayedTime = FormatTime(msec);
        }

        private void StartTimer()
        {
            if (timerRunning)
            {
                return;
            }
            timerRunning = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                // The flag follows _isPlaying on each tick. Returning false ends the repeating
                // timer, and the cleared flag lets StartTimer begin a new one later.
                timerRunning = _isPlaying;
                if (timerRunning)
                {
                    ShowPosition(playlist.GetCurrentPosition());
                }
                return timerRunning;
            });
        }

        /// <summary>
        /// Minutes and two-digit seconds, as Song.PlayLength shows them.
        /// </summary>
        private static string FormatTime(double msec)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(msec);
            // For example, 185000 ms gives 3:05. 3725000 ms gives 62:05, because whole minutes are
            // not split into hours.
            return (int)time.TotalMinutes + ":" + time.Seconds.ToString("00");
        }

        public void SearchSong(bool isSearching)
        {
            if (isSearching)
            {
                SearchListVM.Search();
            }
            else
            {
                SearchListVM.Clear();
            }
        }

        public void ClearList()
        {
            playlist.ClearSongList();
        }

        public void IsRefreshing(bool isRefreshing)
        {
            PlaylistVM.IsRefreshing = isRefreshing;
        }

        /// <summary>
        /// Back on screen, the page takes up a playlist that PlaylistsView has made current.
        /// </summary>
        public void SetPageStatus(bool onScreen)
        {
            pageOnScreen = onScreen;
            // The playlists are compared by reference, so only a different Playlist object leads
            // to SetPlaylist.
            if (onScreen && MusicPlayerService.Instance.CurrentPlaylist != playlist)
            {
                SetPlaylist(MusicPlayerService.Instance.CurrentPlaylist);
            }
        }
    }
}
