/*
 * Rebuilds SearchList from scratch on each Search. The old SongViewModels are disposed first. Then
 * each song of the service's current playlist whose title or artist contains SearchTxt, ignoring
 * case, gets a new view model. Setting SearchTxt searches at once.
 */
using System;
using System.Collections.ObjectModel;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// Lists the songs of the current playlist whose title or artist holds SearchTxt.
    /// </summary>
    public class SearchListViewModel : BaseViewModel
    {
        public ObservableCollection<SongViewModel> SearchList { get; private set; }

        private string _searchTxt = "";
        public string SearchTxt
        {
            get { return _searchTxt; }
            set
            {
                // Null becomes empty. An empty text is found in every string, so an empty search
                // lists every song that has a title or an artist.
                _searchTxt = value ?? "";
                OnPropertyChanged();
                Search();
            }
        }

        public SearchListViewModel()
        {
            SearchList = new ObservableCollection<SongViewModel>();
        }

        public void Search()
        {
            Clear();
            foreach (Song song in MusicPlayerService.Instance.CurrentPlaylist.SongList)
            {
                if (Holds(song.Title) || Holds(song.Artist))
                {
                    SearchList.Add(MusicPlayerService.Instance.ViewModelHelper.CreateViewModel(song));
                }
            }
        }

        public void Clear()
        {
            foreach (SongViewModel vm in SearchList)
            {
                // Disposing unhooks each view model from its song's ValueChanged before the list
                // lets it go.
                vm.Dispose();
            }
            SearchList.Clear();
        }

        private bool Holds(string text)
        {
            return text != null && text.IndexOf(_searchTxt, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
