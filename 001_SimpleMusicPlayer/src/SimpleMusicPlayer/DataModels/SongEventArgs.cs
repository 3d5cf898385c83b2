/*
 * Event data carrying one SongValueChange, set through its property after construction.
 */
using System;

namespace SimpleMusicPlayer.DataModels
{
    public class SongEventArgs : EventArgs
    {

        public SongValueChange valueChange { get; set; }

        public SongEventArgs() : base()
        {
        }

    }
}
