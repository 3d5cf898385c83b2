using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.ViewModels;

namespace SimpleMusicPlayer.Tools
{
    /// <summary>
    /// Behind the scenes helper with ViewModels
    /// </summary>
    /// <remarks>Serves as a layer between execute and view, MainPage in this case.</remarks>
    public class ViewModelHelper
    {

        /// <summary>
        /// Removes the songs from list, and updates it accordingly
        /// </summary>
        /// <returns>No returns. Function executed directly.</returns>
        /// <param name="songList">Song list.</param>
        public void RemoveSongsFromList(IList<SongViewModel> songList)
        {
            // The playlist is the source of truth; this trims the view list to match it after
            // removals, assuming only removals happened.
            Playlist playlist = Services.MusicPlayerService.Instance.CurrentPlaylist;

            // Equal counts are taken to mean nothing was removed; contents are not compared.
            if (playlist.SongList.Count == songList.Count)//if they are equal, no update needed
            {
                return;
            }

            if (playlist.SongList.Count == 0)//if none are left, just remove all from songList
            {
                RemoveAllSongVM(songList);
                return;
            }

            for (int i = 0; i < playlist.SongList.Count; i++)
            {
                Song song = playlist.SongList.ElementAt(i);
                // Songs with UniqueId 0 are skipped and their view position is not checked.
                if (song.UniqueId == 0)
                {
                    continue;
                }

                // After this call the view entry at i matches playlist song i, unless the view
                // list ran out.
                RemoveIfNotEqual(song, i, songList);
            }
            if (playlist.SongList.Count < songList.Count)//if they are still not equal
            {//remove all songs that are left, to match the number in song list
               // Anything left past the playlist length is trailing removals and is dropped from
               // the end.
               while (playlist.SongList.Count < songList.Count)
               {
                    RemoveSongVM(songList, playlist.SongList.Count);
               }
            }
        }

        /// <summary>
        /// Removes the song VM if the song at position does not equal the list at position
        /// </summary>
        /// <returns>void, executed directly</returns>
        /// <param name="song">Song.</param>
        /// <param name="pos">Position.</param>
        /// <param name="songList">Song list.</param>
        void RemoveIfNotEqual(Song song, int pos, IList<SongViewModel> songList)
        {
            SongViewModel vm = songList.ElementAt(pos);
            // Removes view entries at pos until one matches, e.g. view [A,B,C], playlist [A,C]: at
            // pos 1 B is removed and C then matches.
            if (!(vm.GetSong()).Equals(song))
            {
                RemoveSongVM(songList, pos);//recursive call until equals or pos out of range in songList
                if (pos < songList.Count)
                {
                    RemoveIfNotEqual(song, pos, songList);
                }
            }
        }


        /// <summary>
        /// Removes the song VM
        /// </summary>
        /// <returns><c>void</c>Executed Directly.</returns>
        /// <param name="songList">Song list.</param>
        /// <param name="pos">Position.</param>
        void RemoveSongVM(IList<SongViewModel> songList, int pos)
        {
            SongViewModel vm = songList.ElementAt (pos);
            // Each view model is disposed before removal so it lets go of its song.
            vm.Dispose();
            songList.RemoveAt(pos);
        }
            

        /// <summary>
        /// Removes all SongVM
        /// </summary>
        /// <returns><c>void</c>Executed Directly.</returns>
        /// <param name="songList">Song list.</param>
        void RemoveAllSongVM(IList<SongViewModel> songList)
        {
            foreach (SongViewModel vm in songList)
            {
                vm.Dispose();
            }

            // Cleared after the loop because removing during the foreach would invalidate the
            // enumerator.
            songList.Clear();
        }
           
        /// <summary>
        /// Moves songs if order is changed. Btter then adding and removing when sorting, old instances can be used
        /// </summary>
        /// <returns><c>void</c>Call methods directly.</returns>
        /// <param name="songList">Song list.</param>
        public void MoveSongs(ObservableCollection<SongViewModel> songList)
        {
            var playlist = Services.MusicPlayerService.Instance.CurrentPlaylist;
        
            // Assumes both lists hold the same songs and the same count; only order differs.
            for (int i = 0; i < playlist.SongList.Count; i++)//loop length equals playlist length
            {
                Song song = playlist.SongList.ElementAt(i);
                SongViewModel vm = songList.ElementAt(i);
                if (!song.Equals(vm.GetSong()))
                {
                    // Search starts after i because positions before i are already in playlist
                    // order.
                    int oldPos = FindOldPos(songList, song, i + 1);
                    // Move reuses the existing view model and raises a single move notification,
                    // rather than remove plus add.
                    songList.Move(oldPos, i);
                }
            }
        }


        /// <summary>
        /// Gives the old position to move
        /// </summary>
        /// <returns>The old position.</returns>
        /// <param name="songList">Song list.</param>
        /// <param name="song">Song.</param>
        /// <param name="fromPos">From position.</param>
        int FindOldPos(IList<SongViewModel> songList, Song song, int fromPos)
        {
            
            // Linear scan, so reordering a list of n songs costs up to O(n²).
            for(int i = fromPos; i < songList.Count; i++)
            {
                if(songList.ElementAt(i).GetSong().Equals(song))
                {
                    return i;
                }
            }

            // Thrown when the song has no view model past fromPos, i.e. the two lists hold
            // different songs.
            throw new ArgumentOutOfRangeException("Did not find position of SongViewModel");
        }


        /// <summary>
        /// Creates the song vi ew model.
        /// </summary>
        /// <returns>The song vi ew model.</returns>
        /// <param name="song">Song.</param>
        public SongViewModel CreateViewModel (Song song)
        {
            return new SongViewModel (song);
        }
    }
}
