/*
 * Wraps one IFolderItem as a row of the folder picker. Name and ItemIcon are read from the item. A
 * tap runs ItemSelectedCommand, which hands this view model to the parent. A real change of Picked
 * is reported to the parent's ItemPicked, so the parent can keep track of every pick across
 * folders.
 */
using System.Windows.Input;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;
using Xamarin.Forms;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// One folder or file in PickSongsView; taps and picks go to the parent.
    /// </summary>
    public class FolderItemViewModel : BaseViewModel
    {
        private IFolderItem folderItem;
        private IParent parent;

        public FolderItemViewModel(IFolderItem folderItem, IParent parent, bool picked)
        {
            this.folderItem = folderItem;
            this.parent = parent;
            // The field is set directly rather than through Picked, so building a row with its
            // remembered pick state does not call the parent's ItemPicked back.
            _picked = picked;
            ItemSelectedCommand = new Command(() => parent.ItemSelected(this));
        }

        public string Name { get { return folderItem.Name; } }

        public string ItemIcon { get { return folderItem.IsFolder ? "icons_folder.png" : "icons_file.png"; } }

        private bool _picked;
        public bool Picked
        {
            get { return _picked; }
            set
            {
                if (_picked != value)
                {
                    _picked = value;
                    OnPropertyChanged();
                    // This runs only on a real change and after PropertyChanged, so the parent
                    // reads the new value of Picked.
                    parent.ItemPicked(this);
                }
            }
        }

        /// <summary>
        /// Folders and music files can be picked.
        /// </summary>
        public bool PickedAllowed
        {
            get { return folderItem.IsFolder || MusicPlayerService.Instance.PlaylistHandler.IsMusicFile(folderItem.FileType); }
        }

        public ICommand ItemSelectedCommand { get; private set; }

        public IFolderItem GetFolderItem()
        {
            return folderItem;
        }
    }
}
