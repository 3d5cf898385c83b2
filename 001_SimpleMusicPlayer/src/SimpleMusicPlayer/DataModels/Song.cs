/*
 * Song holds one track's metadata and queue status, and forwards list actions (queue, select,
 * delete, move up or down) to the Playlist given through SetParent, doing nothing while none is
 * set. Setting HasError, InQueue or QueueNumber raises ValueChanged, naming the changed property,
 * but only when the new value differs from the old one. Identity rests on UniqueId, which
 * FullFilePath assigns the first time it is set, and Equals compares only that id.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace SimpleMusicPlayer.DataModels
{
    public class Song
    {
        public int SongNumber {get;set;}
        public string Title {get;set;}
        public string Artist {get;set;}
        public string AlbumArtist {get;set;}
        public string Album {get;set;}
        public string Genre {get;set;}
        public string Year {get;set;}

        private int _duration;
        public int Duration { 
            get { return _duration; }
            set 
            { 
                _duration = value; 
                // PlayLength is derived only while it is still null, so a value set earlier is
                // kept and later Duration changes do not update it.
                if (PlayLength == null)
                {
                    TimeSpan PlayTime = TimeSpan.FromMilliseconds(_duration);
                    // Seconds under 10 get a leading zero: 185000 ms is 3 minutes 5 seconds,
                    // giving "3:05", while 200000 ms gives "3:20".
                    PlayLength = PlayTime.Minutes + (PlayTime.Seconds > 9 ? ":" + PlayTime.Seconds :  ":0" + PlayTime.Seconds);
                }
            }
        }
        public string PlayLength {get;set;}
        public string FullFilePath
        {
            get { return fullFilePath; }
            set 
            { 
                fullFilePath = value;
                // The id is assigned only while it is still 0, so later path changes keep the
                // first id; it combines the path's hash, the current millisecond and a constant
                // offset.
                if (UniqueId == 0)
                    UniqueId = fullFilePath.GetHashCode() + DateTime.Now.Millisecond + 1357531;
            }
        }
        public string FileName {get;set;}
        public string FileType {get;set;}

        public event ValueChangedEventHandler ValueChanged;
        public delegate void ValueChangedEventHandler(Object source, SongEventArgs args);
        protected virtual void OnValueChanged(SongValueChange songVC)
        {
            if(ValueChanged != null)
                this.ValueChanged(this, new SongEventArgs {valueChange = songVC});
        }

        /// <summary>
        /// Set by SetParent and cleared by PrepareToDispose; Queue, Select, Delete, MoveUp and
        /// MoveDown have no effect while it is null.
        /// </summary>
        private Playlist parent;
        private string fullFilePath; 

        int _uniqueId;
        public int UniqueId {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        private bool _hasError;
        public bool HasError
		{ 
			get { return _hasError; } 
			set 
			{ 
				// Assigning the same value again raises no ValueChanged event.
				if (_hasError != value) {
					_hasError = value;
					OnValueChanged(SongValueChange.HasError); 
				}
			}
		}

        public SongErrorState ErrorType {get;set;}

        private bool _inQueue;
        public bool InQueue 
		{ 
			get { return _inQueue; } 
			set 
			{ 
				if (_inQueue != value) {
					_inQueue = value;
					OnValueChanged(SongValueChange.InQueue); 
				}
			}
		}

        //tracks position in the queue
        private int _queueNumber;
        public int QueueNumber {
            get { return _queueNumber; }
            set 
			{ 
				if (_queueNumber != value) {
					_queueNumber = value;
					OnValueChanged(SongValueChange.QueueNumber); 
				}
			}
        }   

        public Song()
        {
            
        }

        public override bool Equals(object obj)
        {
            Song songObj = obj as Song;
            if (songObj == null)
                return false;

            // A song whose id is still 0 equals no song, not even itself.
            if (this.UniqueId == 0 || songObj.UniqueId == 0)
                return false;

            if (this.UniqueId == songObj.UniqueId)
                return true;

            return false;
        }

        public void SetParent(Playlist playlist)
        {
            parent = playlist;
        }

        public void Queue()
        {
            if (parent != null)
                parent.Queue(this);
        }

        public void Select()
        {
            if (parent != null)
                parent.Selected(this);
        }

        public void Delete()
        {
            if (parent == null)
                return;

            parent.Remove(this);
        }

        public void MoveUp()
        {
            if (parent == null)
                return;

            parent.MoveUp(this);
        }

        public void MoveDown()
        {
            if (parent == null)
                return;

            parent.MoveDown(this);
        }

        //Remove refences to free up memory
        internal void PrepareToDispose()
        {
            // This has to run before parent is cleared, because Queue only reaches the playlist
            // while parent is set.
            if (InQueue)
                this.Queue();   //released from queue

            parent = null;
        }
    }
}
