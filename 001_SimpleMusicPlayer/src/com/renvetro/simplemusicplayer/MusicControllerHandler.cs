/*
 * Declares four delegate types with the standard (object sender, EventArgs e) signature for
 * buffering, cover-reload, playing and status-change events.
 */
using Android.Graphics;
using System;

namespace com.renvetro.simplemusicplayer
{
    public delegate void BufferingEventHandler(object sender, EventArgs e);
    public delegate void CoverReloadedEventHandler(object sender, EventArgs e);
    public delegate void PlayingEventHandler(object sender, EventArgs e);
    public delegate void StatusChangedEventHandler(object sender, EventArgs e);
}
