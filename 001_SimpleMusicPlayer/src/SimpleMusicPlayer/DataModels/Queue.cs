using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleMusicPlayer.DataModels
{
    public class Queue
    {
        private List<Song> songList;

        /// <summary>
        /// Initializes a new instance of the Queue class.
        /// </summary>
        public Queue()
        {
            // QueueNumber on each song mirrors its one-based index here, 0 meaning not queued.
            this.songList = new List<Song>();
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <returns>The count.</returns>
        public int Count()
        {
            return this.songList.Count;
        }

        /// <summary>
        /// Determines whether this instance has next song in queue.
        /// </summary>
        /// <returns>True if count is more than 0, otherwise false</returns>
        public bool HasNext()
        {
            if (0 < this.songList.Count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the next song
        /// </summary>
        /// <returns>The next song.</returns>
        public Song GetNext()
        {
            try
            {
                // On an empty queue ElementAt throws and the catch returns null, so callers must
                // check HasNext or null.
                Song nextSong = this.songList.ElementAt(0);
                this.RemoveSong(0);
                // Renumbers from 0: queue [A1,B2,C3] becomes [B1,C2].
                this.RefreshList(0);
                return nextSong;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Adds the specified song to queue
        /// </summary>
        /// <param name="song">Song.</param>
        public void Add(Song song)
        {
            this.songList.Add(song);
            song.InQueue = true;
            // Adding the same song twice leaves it listed twice, with the later number overwriting
            // the earlier.
            song.QueueNumber = this.songList.Count; //one-based, count = queuenumber
        }

        /// <summary>
        /// Remove the specified song.
        /// </summary>
        /// <param name="song">Song.</param>
        public void Remove(Song song)
        {
            int pos = 0;
            bool found = false;

            for (int i = 0; i < songList.Count; i++)
            {
                // Only the first equal entry is removed.
                if (songList.ElementAt(i).Equals(song))
                {
                    pos = i;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return;//no song found
            }

            this.RemoveSong(pos);
            // Only entries from pos onward shift, so renumbering starts there.
            this.RefreshList(pos);
        }

        /// <summary>
        /// Clear the queue.
        /// </summary>
        public void Clear()
        {
            int count = this.songList.Count;
            for (int i = 0; i < count; i++)
            {
                // Always removes index 0, so each song is reset in order and the count fixed up
                // front stays valid.
                this.RemoveSong(0);
            }
        }

        /// <summary>
        /// Removes the song given position .
        /// </summary>
        /// <param name="pos">Position of song.</param>
        private void RemoveSong(int pos)
        {
            
            // An out-of-range position is silently ignored.
            try
            {
                Song song = this.songList.ElementAt(pos);
                // Reset before removal so the song never stays marked queued after leaving the
                // list.
                this.ResetSong(song);
                this.songList.RemoveAt(pos);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Reset the specified song.
        /// </summary>
        /// <param name="song">Song.</param>
        private void ResetSong(Song song)
        {
            song.InQueue = false;
            song.QueueNumber = 0;
        }

        /// <summary>
        /// Refreshs the list from the given index
        /// </summary>
        /// <param name="fromPos">From position.</param>
        private void RefreshList(int fromPos)
        {
            for (int i = fromPos; i < this.songList.Count; i++)
            {
                this.songList.ElementAt(i).QueueNumber = i + 1; //one base
            }
        }
    }
}
