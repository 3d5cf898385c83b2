/*
 * Mirrors the service's current playlist in SongList. The constructor fills the list and
 * subscribes to SongListChanged. Each change then either appends the songs past the list's end, or
 * lets ViewModelHelper remove or reorder the view models in place. MainPageViewModel calls
 * RemoveListener before it replaces this object for another playlist.
 */
using System;
using System.Collections.ObjectModel;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;
using SimpleMusicPlayer.Tools;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// The songs of the current playlist as SongViewModels, kept in step with its SongListChanged.
    /// </summary>
    public class SongListViewModel : BaseViewModel
    {
        private Playlist playlist;
        private ViewModelHelper helper;

        public ObservableCollection<SongViewModel> SongList { get; private set; }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { _isRefreshing = value; OnPropertyChanged(); }
        }

        public SongListViewModel()
        {
            playlist = MusicPlayerService.Instance.CurrentPlaylist;
            helper = MusicPlayerService.Instance.ViewModelHelper;
            SongList = new ObservableCollection<SongViewModel>();
            AddNewSongs();
            playlist.SongListChanged += Playlist_SongListChanged;
        }

        public SongViewModel FindViewModel(Song song)
        {
            foreach (SongViewModel vm in SongList)
            {
                // Songs are matched with Equals and the first match wins. Null comes back when the
                // song is not listed, and SongListView's ScrollToCurrent skips a null item.
                if (vm.GetSong().Equals(song))
                {
                    return vm;
                }
            }
            return null;
        }

        private void AddNewSongs()
        {
            // Songs are only ever appended, so the new ones are those past the list's end.
            for (int i = SongList.Count; i < playlist.SongList.Count; i++)
            {
                SongList.Add(helper.CreateViewModel(playlist.SongList[i]));
            }
        }

        private void Playlist_SongListChanged(SongListState state, EventArgs args)
        {
            switch (state)
            {
                case SongListState.Added:
                    AddNewSongs();
                    break;
                case SongListState.Removed:
                    helper.RemoveSongsFromList(SongList);
                    break;
                case SongListState.Moved:
                    helper.MoveSongs(SongList);
                    break;
            }
        }

        /// <summary>
        /// Stops following the playlist and lets go of the songs.
        /// </summary>
        public void RemoveListener()
        {
            // Unsubscribing stops further playlist changes from reaching this list.
            playlist.SongListChanged -= Playlist_SongListChanged;
            foreach (SongViewModel vm in SongList)
            {
                vm.Dispose();
            }
        }
    }
}
