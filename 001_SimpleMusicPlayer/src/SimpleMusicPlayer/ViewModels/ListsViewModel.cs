/*
 * Backs the playlists page. Lists is filled once from the XmlHandler's playlist names. The
 * commands then keep the XML store and Lists in step: AddPlaylist and RemovePlaylist change the
 * store first and then the collection. ChangePlaylist loads the selected playlist and disposes the
 * old current one. It then makes the new one current in MusicPlayerService and stores its name as
 * a setting. The page is kept only for DisplayAlert messages.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;
using SimpleMusicPlayer.Tools;
using Xamarin.Forms;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// Creates, removes and changes playlists for PlaylistsView.
    /// </summary>
    public class ListsViewModel : BaseViewModel
    {
        private Page page;
        private IXmlHandler xmlHandler;

        public ListsViewModel(Page page)
        {
            this.page = page;
            xmlHandler = MusicPlayerService.Instance.XmlHandler;
            Lists = new ObservableCollection<PlaylistItemViewModel>();
            foreach (string name in xmlHandler.GetPlaylists())
            {
                Lists.Add(new PlaylistItemViewModel(name));
            }

            AddCommand = new Command(AddPlaylist);
            RemoveCommand = new Command(RemovePlaylist);
            ChangeCommand = new Command(ChangePlaylist);
        }

        public ObservableCollection<PlaylistItemViewModel> Lists { get; private set; }

        private string _playlistName;
        public string PlaylistName
        {
            get { return _playlistName; }
            set { _playlistName = value; OnPropertyChanged(); }
        }

        private PlaylistItemViewModel _selectedPlaylist;
        public PlaylistItemViewModel SelectedPlaylist
        {
            get { return _selectedPlaylist; }
            set { _selectedPlaylist = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// This is read from the service each time, so after ChangePlaylist raises the change, the
        /// view shows the new name.
        /// </summary>
        public string CurrentPlaylist { get { return MusicPlayerService.Instance.CurrentPlaylist.Name; } }

        public ICommand AddCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand ChangeCommand { get; private set; }

        /// <summary>
        /// Names are not checked for duplicates, as XmlHandler.CreatePlaylist says.
        /// </summary>
        private void AddPlaylist()
        {
            // For example, a name of "   " counts as blank, so the alert shows and nothing is
            // created.
            if (string.IsNullOrWhiteSpace(PlaylistName))
            {
                page.DisplayAlert("Playlists", "Give the new playlist a name.", "OK");
                return;
            }

            xmlHandler.CreatePlaylist(PlaylistName);
            Lists.Add(new PlaylistItemViewModel(PlaylistName));
            // Clearing the name readies the entry for the next playlist.
            PlaylistName = "";
        }

        /// <summary>
        /// The standard playlist and the current one stay.
        /// </summary>
        private void RemovePlaylist()
        {
            // For example, with nothing selected, or with the standard or current playlist
            // selected, the alert shows and nothing is removed.
            if (SelectedPlaylist == null
                || SelectedPlaylist.PlaylistName == xmlHandler.GetStdPlaylistName()
                || SelectedPlaylist.PlaylistName == CurrentPlaylist)
            {
                page.DisplayAlert("Playlists", "Select a playlist that is neither the standard nor the current one.", "OK");
                return;
            }

            xmlHandler.RemovePlaylist(SelectedPlaylist.PlaylistName);
            Lists.Remove(SelectedPlaylist);
            // Clearing the selection means a second Remove tap shows the alert instead of acting
            // on an entry that is gone.
            SelectedPlaylist = null;
        }

        private void ChangePlaylist()
        {
            // Choosing the playlist that is already current does nothing, so it is not disposed
            // and reloaded.
            if (SelectedPlaylist == null || SelectedPlaylist.PlaylistName == CurrentPlaylist)
            {
                return;
            }

            Playlist playlist = xmlHandler.FetchPlaylist(SelectedPlaylist.PlaylistName);
            // The old playlist is disposed before the new one takes its place. MainPageViewModel
            // notices the new one through SetPageStatus when its page shows again.
            MusicPlayerService.Instance.CurrentPlaylist.Dispose();
            MusicPlayerService.Instance.CurrentPlaylist = playlist;
            SettingHandler.Instance.SaveSettingValue(SettingHandler.playlistKey, playlist.Name);
            OnPropertyChanged(nameof(CurrentPlaylist));
        }
    }
}
