using System.Collections.ObjectModel;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// The current playlist's songs for EditListView, with their move and delete commands.
    /// </summary>
    public class EditListViewModel : SongListViewModel
    {
        public ObservableCollection<SongViewModel> EditList { get { return SongList; } }
    }
}
