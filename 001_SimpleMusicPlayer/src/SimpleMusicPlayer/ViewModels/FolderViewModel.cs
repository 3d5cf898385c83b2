/*
 * Drives the folder browser. A null currentFolder means the top level, which lists the helper's
 * folders. Otherwise FolderContent holds the listing of currentFolder. Every listing goes through
 * ShowContent, which rebuilds the row view models and marks a row as picked when its full path is
 * in pickedItems. The rows call back through IParent: ItemSelected opens folders and ItemPicked
 * adds or removes paths. SaveFilesAsync then hands the whole dictionary to PlaylistHandler.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;
using Xamarin.Forms;

namespace SimpleMusicPlayer.ViewModels
{
    /// <summary>
    /// Browses the device folders for PickSongsView. The top level lists the helper's folders;
    /// picks are kept by full path across folders until they are saved.
    /// </summary>
    public class FolderViewModel : BaseViewModel, IParent
    {
        private IFolderHelper folderHelper;
        private IFolderItem currentFolder;
        private List<IFolderItem> topFolders;
        private Dictionary<string, FolderItemViewModel> pickedItems;

        public FolderViewModel()
        {
            folderHelper = MusicPlayerService.Instance.FolderHelper;
            pickedItems = new Dictionary<string, FolderItemViewModel>();
            FolderContent = new ObservableCollection<FolderItemViewModel>();
            GoBackCommand = new Command(MoveUpOneLevel);
            HomeCommand = new Command(ShowTopLevel);

            topFolders = new List<IFolderItem>();
            // The music and download folders are always listed. The SD card folder is listed only
            // when the helper returns one, and it is renamed for display.
            topFolders.Add(folderHelper.GetMusicFolder());
            topFolders.Add(folderHelper.GetDownloadFolder());
            IFolderItem sdFolder = folderHelper.GetSDFolder();
            if (sdFolder != null)
            {
                sdFolder.Name = "SD card";
                topFolders.Add(sdFolder);
            }
            // Name is set on the result, so GetTopFolder has to return a folder here.
            IFolderItem topFolder = folderHelper.GetTopFolder();
            topFolder.Name = "Top";
            topFolders.Add(topFolder);

            ShowTopLevel();
        }

        public ObservableCollection<FolderItemViewModel> FolderContent { get; private set; }

        public string CurrentFolderPath { get { return currentFolder == null ? "" : currentFolder.FullPath; } }

        public ICommand GoBackCommand { get; private set; }
        public ICommand HomeCommand { get; private set; }

        public bool IsAtToopLevel()
        {
            return currentFolder == null;
        }

        private void ShowTopLevel()
        {
            ShowContent(null, topFolders);
        }

        /// <summary>
        /// Up one folder; from one of the top folders back to the top level.
        /// </summary>
        public void MoveUpOneLevel()
        {
            if (IsAtToopLevel())
            {
                return;
            }

            // Folders are matched by FullPath. From any top folder, Back shows the top list
            // instead of opening that folder's parent.
            if (topFolders.Any(folder => folder.FullPath == currentFolder.FullPath))
            {
                ShowTopLevel();
            }
            else
            {
                OpenFolder(currentFolder.GetParent());
            }
        }

        /// <summary>
        /// This is async void, so the caller returns at once. The view keeps the old content until
        /// the awaited listing reaches ShowContent.
        /// </summary>
        private async void OpenFolder(IFolderItem folder)
        {
            // A folder that can't be listed shows as empty.
            IList<IFolderItem> content = await folder.GetFolderContentAsync();
            ShowContent(folder, content ?? new List<IFolderItem>());
        }

        private void ShowContent(IFolderItem folder, IList<IFolderItem> content)
        {
            currentFolder = folder;
            FolderContent.Clear();
            foreach (IFolderItem item in content)
            {
                // Picks survive leaving a folder. For example, a song picked in Music stays
                // checked after going up and reopening Music, because its path is still in
                // pickedItems.
                FolderContent.Add(new FolderItemViewModel(item, this, pickedItems.ContainsKey(item.FullPath)));
            }
            OnPropertyChanged(nameof(CurrentFolderPath));
        }

        public void ItemSelected(FolderItemViewModel item)
        {
            if (item.GetFolderItem().IsFolder)
            {
                OpenFolder(item.GetFolderItem());
            }
        }

        public void ItemPicked(FolderItemViewModel item)
        {
            string path = item.GetFolderItem().FullPath;
            if (item.Picked)
            {
                // The indexer is used, so picking the same path again replaces the entry instead
                // of throwing on a duplicate key.
                pickedItems[path] = item;
            }
            else
            {
                pickedItems.Remove(path);
            }
        }

        /// <summary>
        /// PlaylistHandler adds the picked songs in the background.
        /// </summary>
        public Task SaveFilesAsync()
        {
            // The returned task is already complete, so awaiting it does not wait for the songs to
            // be added.
            MusicPlayerService.Instance.PlaylistHandler.SaveFilesToPlaylist(pickedItems);
            return Task.CompletedTask;
        }
    }
}
