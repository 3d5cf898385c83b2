using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SimpleMusicPlayer.ViewModels;
using SimpleMusicPlayer.DataModels;
using System.Linq;
using System.Threading.Tasks;
using SimpleMusicPlayer.Services;

namespace SimpleMusicPlayer.Tools
{
    /// <summary>
    /// Communicate between the MainPage and the MusicPlayerService about the current Playlist
    /// </summary>
    public class PlaylistHandler
    {
        
        /// <summary>
        /// Filters working music file formats
        /// </summary>
        /// <remarks> 
        /// This increases program diversity. Only music will work in playlists.
        /// To add a new format, just add its file extension to the hashset
        /// </remarks>
        private HashSet<string> playableFileFormats;

        /// <summary>
        /// Contructor method for PlaylistHandler
        /// </summary>
        public PlaylistHandler()
        {
            // Entries are bare extensions without a leading dot and compared case-sensitively, so
            // "MP3" or ".mp3" will not match.
            this.playableFileFormats = new HashSet<string>();
            this.playableFileFormats.Add("mp3");
            this.playableFileFormats.Add("wav");
            this.playableFileFormats.Add("3gp");
            this.playableFileFormats.Add("mp4");
            this.playableFileFormats.Add("m4a");
        }

        /// <summary>
        /// Checks if the the music file is of working type
        /// </summary>
        /// <returns>True if file type file extension is in playableFileFormats, false if not in playableFileFormats</returns>
        /// <param name="type">Type.</param>
        public bool IsMusicFile(string type)
        {
            // Only checks membership; the caller has to pass the extension in the same form as the
            // set entries.
            return this.playableFileFormats.Contains(type);
        }

        /// <summary>
        /// Saves the files to playlist.
        /// </summary>
        /// <param name="selectedItems">Selected items.</param>
        public void SaveFilesToPlaylist(Dictionary<string, FolderItemViewModel> selectedItems )
        {
           
            // An empty selection returns early, so the loading indicator is never shown for
            // nothing.
            if (selectedItems.Count == 0)
            {
                return;
            }

            // Fire-and-forget: the files are collected and appended after this method has already
            // returned.
            SaveFiles(selectedItems);
        }

        /// <summary>
        /// Saves the Files in background thread.
        /// </summary>
        /// <returns>No return value.</returns>
        /// <param name="selectedItems">Selected items.</param>
        async void SaveFiles (Dictionary<string, FolderItemViewModel> selectedItems)
        {
            // The loading flag touches the page, so it is marshalled to the UI thread while
            // collection continues here.
            Device.BeginInvokeOnMainThread (() => {
                SetIsLoading (true);
            }
                );

            // Exceptions thrown after this await surface on the synchronization context, not to
            // the caller, because the method is async void.
            List<IFolderItem> playlist = await GetSelectedFiles (selectedItems);
            // Items are appended in selection order, folders expanded depth-first in place.
            MusicPlayerService.Instance.CurrentPlaylist.AddFilesToPlaylist (playlist);

            // Runs only if collection and appending succeed; a failure above leaves the loading
            // indicator on.
            Device.BeginInvokeOnMainThread (() => {
                SetIsLoading (false);
            }
                );
        }

        /// <summary>
        /// Saves all files to plyalist recursively
        /// </summary>
        /// <returns>All files of selectedItems, subfolders incuded</returns>
        /// <param name="selectedItems">Selected items.</param>
        async Task<List<IFolderItem>> GetSelectedFiles (Dictionary<string, FolderItemViewModel> selectedItems)
        {
            List<IFolderItem> allFiles = new List < IFolderItem > ();
            
            // Selection order follows the dictionary's enumeration order, which is not guaranteed
            // to match the order items were picked.
            List<IFolderItem> folderItems = GetSelectedFolderItems (selectedItems);
            // A top-level folder is level 10 and each subfolder one less, so eleven folder levels
            // are expanded in total.
            int subfolderLevel = 10;//go up to ten subfolder levels deep

            foreach (IFolderItem folderItem in folderItems) {
                if (folderItem.IsFolder) {
                    // Awaited one folder at a time, so results keep the folder's listing order.
                    await AddFolder (folderItem, subfolderLevel, allFiles);
                } else {
                    // Top-level files are added without an IsMusicFile check.
                    AddFile (folderItem, allFiles);
                }
            }

            return allFiles;
        }

        /// <summary>
        /// Fills a list of IFolderItems with items from a Dictionary
        /// </summary>
        /// <returns>List with IFolderItems</returns>
        /// <param name="selectedItems">Selected items.</param>
        List<IFolderItem> GetSelectedFolderItems (Dictionary<string, FolderItemViewModel> selectedItems)
        {
            List<IFolderItem> selectedFolderItems = new List<IFolderItem> ();

            // Copies the values first, so the loop does not enumerate the dictionary directly.
            foreach (var item in selectedItems.Values.ToList ()) {
                selectedFolderItems.Add (item.GetFolderItem ());
            }

            return selectedFolderItems;
        }

        /// <summary>
        /// Method for adding a file to list of Songs that can be added to playlist
        /// </summary>
        /// <param name="folderItem">Folder item.</param>
        /// <param name="allFiles">All files.</param>
        void AddFile (IFolderItem folderItem, List<IFolderItem> allFiles)
        {
            // No filtering or duplicate check; selecting a file and its folder adds it twice.
            allFiles.Add (folderItem);
        }

        /// <summary>
        /// Method for adding all files to Songs, recursively with parameter subfolderLevel
        /// </summary>
        /// <returns>Songs in folder and Songs in subfolders up to subfolderLevel recursion</returns>
        /// <param name="folderItem">Folder item.</param>
        /// <param name="subfolderLevel">How far down should the algorith go? 0 = base folder</param>
        /// <param name="allFiles">All files.</param>
        async Task AddFolder(IFolderItem folderItem, int subfolderLevel, List<IFolderItem> allFiles)
        {
            // Each folder listing is awaited before its entries are visited, keeping depth-first
            // order.
            IList<IFolderItem> folderContent = await folderItem.GetFolderContentAsync();
            // A folder that can't be listed gives null and adds nothing.
            if (folderContent == null)
            {
                return;
            }

            foreach(IFolderItem nested in folderContent)
            {
                // Once subfolderLevel reaches 0, subfolders are not expanded but are passed to
                // AddFile as items themselves.
                if (nested.IsFolder && subfolderLevel > 0)
                {
                    await AddFolder(nested, subfolderLevel - 1, allFiles);
                }
                else
                {
                    AddFile(nested, allFiles);
                }
            }
        }
            
        void SetIsLoading(bool isloading){
            MainPage.Current.SetIsLoading (isloading);
            }


    }
}
