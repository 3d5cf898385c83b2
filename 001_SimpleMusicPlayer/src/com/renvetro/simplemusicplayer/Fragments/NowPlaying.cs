/*
 * Runs the now-playing screen: it binds to the media player service, shows the current song,
 * cover, position and buffering, and sends the play, pause, next, previous, seek, shuffle,
 * priority and remove buttons to the service. The service's four events come through the
 * connection class and are raised again as this fragment's own events, whose handlers OnCreateView
 * adds and OnDestroyView clears. Playback order is shared with MainActivity: nowPlayingSongs holds
 * the song rows, nowPlayingList maps play slots to row indexes, and nowPlayingSongIndex points one
 * slot past the current song. Most steps move that pointer, work out the current, next and
 * previous songs from it, pass their paths to the service and write the current title into the
 * saved-state XML. Failures in most methods are caught and added to the activity's log file
 * instead of being thrown.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android;
using System.Data;
using Android.App;
using Java.IO;
using Android.Graphics;
using System.IO;

namespace com.renvetro.simplemusicplayer.Fragments
{
    /// <summary>
    /// The fragment reads and writes playback state kept on MainActivity, and reaches the service
    /// only through binder.
    /// </summary>
    public class NowPlaying : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Null until OnServiceConnected runs. Every handler below goes through it, so they expect
        /// the service to be bound first.
        /// </summary>
        Services.MediaPlayerServiceBinder binder;
        /// <summary>
        /// Also acts as a flag that binding has started: OnCreateView binds only while this is
        /// null, so a view that is created again reuses the same binding.
        /// </summary>
        MediaPlayerServiceConnection mediaPlayerServiceConnection;
        Intent mediaPlayerServiceIntent;
        /// <summary>
        /// Set to true by OnServiceConnected and back to false by OnServiceDisconnected.
        /// </summary>
        bool isBound = false;
        /// <summary>
        /// Set from Activity in OnCreateView. It holds the playlists, the play-order list and
        /// pointer, the saved state and the file paths that most methods here use.
        /// </summary>
        MainActivity myActivity;

        public ToggleButton btnShuffle;
        public ToggleButton btnRepeat;
        public Button cmdUpdatePri;
        public Button cmdRemove;
        public TextView lblSongTitle;
        public TextView subtitle;
        public ToggleButton playpause;
        public ImageView cover;

        /// <summary>
        /// The title is taken from the label when removal is confirmed, before PlayNext changes the
        /// label.
        /// </summary>
        public string songToDelete;

        /// <summary>
        /// This is the last playback state the StatusChanged handler acted on. It starts at -1,
        /// which no PlaybackStateCompat state equals, so the first state that arrives is always
        /// handled.
        /// </summary>
        private int lastState = -1;
        /// <summary>
        /// The position in milliseconds at which the Playing handler last refreshed the cover and
        /// buttons.
        /// </summary>
        private int lastPosition;
        /// <summary>
        /// Every 5 seconds it moves the text the service has gathered in errorLog into the log
        /// file.
        /// </summary>
        private System.Timers.Timer ETimer;

        /// <summary>
        /// These are raised by MediaPlayerServiceConnection each time the service raises its event
        /// of the same name.
        /// </summary>
        public event StatusChangedEventHandler StatusChanged;
        public event CoverReloadedEventHandler CoverReloaded;
        public event PlayingEventHandler Playing;
        public event BufferingEventHandler Buffering;

        /// <summary>
        /// Builds the view, binds to the service once, wires the controls and relays, restores the
        /// last selection, then starts the error-log timer.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_nowplaying, container, false);

            // The connection lives as long as the fragment, so a rebuilt view does not bind a
            // second time.
            if (mediaPlayerServiceConnection == null)
            {
                InitilizeMedia();
            }

            // This is set after InitilizeMedia. On the first call myActivity is still null, so a
            // failure there is not written to the log.
            myActivity = (MainActivity)Activity;

            // With a live player the service steps back by itself. Otherwise the activity's
            // previous, current and next songs are rotated here, and the new current and next are
            // passed to the service.
            view.FindViewById<ImageButton>(Resource.Id.previous).Click += async (object sender, EventArgs args) =>
            {
                //This only occurs when the music app is open - when the app has been killed, the service will handle this
                if (binder.GetMediaPlayerService().mediaPlayer != null)
                {
                    await binder.GetMediaPlayerService().PlayPrevious();
                }
                else//this only occurs while App is open - nowPlayingSongs already holds previous song so we don't want to run updatePreviousSong
                {
                    // Moves current to next and previous to current, steps the pointer back, and
                    // fills the labels and cover from the new current row.
                    updatePreviousSong(true);

                    // After the shift, the service gets the new current song and the new next
                    // song.
                    binder.GetMediaPlayerService().setNextSong(myActivity.curPlayingSong, myActivity.curAlbumArt, myActivity.nextPlayingSong, myActivity.nextAlbumArt);
                }
            };

            // The Checked state of this toggle is driven by updateButtonState; the click itself
            // only asks the service to play or pause.
            playpause = view.FindViewById<ToggleButton>(Resource.Id.playpause);
            playpause.Click += (object sender, EventArgs args) =>
            {
                PlayPauseSong();
            };

            // With a live player the service advances. Otherwise the current song is first handed
            // to the service as its previous, then the pointer moves forward.
            view.FindViewById<ImageButton>(Resource.Id.next).Click += async (object sender, EventArgs args) =>
            {
                //if media player is not null, then handle this below - if music player was just started after tapping next button
                //in notification bar - media player is null - so handle accordingly by running updateNextSong
                if (binder.GetMediaPlayerService().mediaPlayer != null)
                {
                    await binder.GetMediaPlayerService().PlayNext();
                }
                else//current song has not started. We need to decrement playlist songindex before running updateNextSong
                {
                    binder.GetMediaPlayerService().setPrevSong(myActivity.curPlayingSong, myActivity.curAlbumArt);
                    // setTitles true makes the labels and cover follow the song that
                    // updateNextSong picks.
                    updateNextSong(true);
                }
            };

           // Toggling shuffle rebuilds nowPlayingList, either weighted and shuffled or in plain
           // order.
           btnShuffle = view.FindViewById<ToggleButton>(Resource.Id.shuffle);
            btnShuffle.Click += (object sender, EventArgs args) =>
            {
                updateShuffleButton();
            };

            btnRepeat = view.FindViewById<ToggleButton>(Resource.Id.repeat);

            TextView position = view.FindViewById<TextView>(Resource.Id.position);
            TextView duration = view.FindViewById<TextView>(Resource.Id.duration);
            SeekBar seekbar = view.FindViewById<SeekBar>(Resource.Id.seekbar);

            // Seeks only on user drags. The Playing handler also sets Progress, which raises this
            // event with FromUser false, and the check keeps those updates from seeking back to
            // where playback already is.
            seekbar.ProgressChanged += async (object sender, SeekBar.ProgressChangedEventArgs e) =>
            {
                if (e.FromUser)
                {
                    if (binder.GetMediaPlayerService().mediaPlayer != null)
                    {
                        await binder.GetMediaPlayerService().Seek(e.Progress);
                    }
                }
            };

            // Runs on each Playing event from the service: it moves the seek bar and time labels,
            // refreshes the cover now and then, and fills the title when it is still empty.
            Playing += (object sender, EventArgs e) =>
            {
                int duration1 = binder.GetMediaPlayerService().Duration;
                // A negative duration or position is skipped, so the bar and labels keep their
                // last values.
                if (duration1 >= 0)
                {
                    seekbar.Max = duration1;
                    duration.Text = GetFormattedTime(duration1);
                }

                int position1 = binder.GetMediaPlayerService().Position;
                if (position1 >= 0)
                {
                    seekbar.Progress = position1;
                    position.Text = GetFormattedTime(position1);
                    // The cover and buttons are refreshed only once the position moves more than
                    // 4096 ms past the last refresh. Example: lastPosition 0, position 5000 gives
                    // a refresh and lastPosition 5000, and the next refresh comes after 9096. A
                    // position that is not ahead of lastPosition, as after a new song or a seek
                    // back, sets lastPosition to 0.
                    if (position1 > lastPosition)
                    {
                        if ((position1 - lastPosition) > 4096)
                        {
                            lastPosition = position1;
                            Activity.RunOnUiThread(() =>
                            {
                                cover.SetImageBitmap(binder.GetMediaPlayerService().Cover as Bitmap);
                                updateButtonState();
                            });
                        }
                    }
                    else
                        lastPosition = 0;
                }

                  // An empty title is filled from the session metadata. If the metadata is
                  // missing, or its title is empty, the service is asked to setMetaData so that a
                  // later tick can fill it.
                  if (lblSongTitle.Text == "")
                {
                    var metadata = binder.GetMediaPlayerService().mediaControllerCompat.Metadata;
                    if (metadata != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            lblSongTitle.Text = metadata.GetString(MediaMetadataCompat.MetadataKeyTitle);
                            if (lblSongTitle.Text == "")
                                binder.GetMediaPlayerService().setMetaData();
                            else
                            {
                                subtitle.Text = metadata.GetString(MediaMetadataCompat.MetadataKeyArtist);
                                // Selected follows whether the session state is Playing right now.
                                playpause.Selected = binder.GetMediaPlayerService().mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StatePlaying ? true : false;
                                // The priority text is refreshed only while the button is shown,
                                // that is, for a shuffled playlist.
                                if (cmdUpdatePri.Visibility == ViewStates.Visible)
                                    setPriButton();

                                // Row 0 of CurState holds the selection to restore. Writing it
                                // after each title change lets setSavedState start from this song
                                // next time.
                                myActivity.SavedState.Tables["CurState"].Rows[0]["Song"] = lblSongTitle.Text;
                                myActivity.SavedState.WriteXml(myActivity.ssFile);
                            }
                        });
                    }
                    else
                        binder.GetMediaPlayerService().setMetaData();
                }
            };

            // The secondary bar shows how much the service reports as buffered, on the same scale
            // as Max.
            Buffering += (object sender, EventArgs e) =>
            {

                seekbar.SecondaryProgress = binder.GetMediaPlayerService().Buffered;
            };

            cover = view.FindViewById<ImageView>(Resource.Id.cover);
            // On a first view the service may not be connected yet, so this can throw. The failure
            // is only logged, and the cover is set later by CoverReloaded or the Playing handler.
            try
            {
                cover.SetImageBitmap(binder.GetMediaPlayerService().Cover as Bitmap);
            }
            catch(Exception imageExec)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": cover.SetImageBitmap : " + imageExec.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
            // The service raises this when its Cover changes, so the image follows it.
            CoverReloaded += (object sender, EventArgs e) =>
            {
                cover.SetImageBitmap(binder.GetMediaPlayerService().Cover as Bitmap);
            };

            cmdRemove = view.FindViewById<Button>(Resource.Id.cmdRemove);
            // Removal goes through getRemoveChoice, which may ask where to remove from, then asks
            // for confirmation.
            cmdRemove.Click += (object sender, EventArgs e) =>
            {
                getRemoveChoice();
            };
            // Hidden until updateButtonState sees a state above Stopped.
            cmdRemove.Visibility = ViewStates.Invisible;

            cmdUpdatePri = view.FindViewById<Button>(Resource.Id.cmdUpdatePri);
            // Cycles the priority 1, 2, 3, then back to 1, judged by the button text; any other
            // text goes to 1. The new priority is written to the first song row whose title
            // matches the label, the playlists are saved, and the shuffled order is rebuilt so the
            // new weight takes effect.
            cmdUpdatePri.Click += (object sender, EventArgs e) =>
            {
                int newPriority;

                if (string.Compare("Pri: 1", cmdUpdatePri.Text) == 0)
                {
                    newPriority = 2;
                    cmdUpdatePri.Text = "Pri: 2";
                }
                else
                {
                    if (string.Compare("Pri: 2", cmdUpdatePri.Text) == 0)
                    {
                        newPriority = 3;
                        cmdUpdatePri.Text = "Pri: 3";
                    }
                    else
                    {
                        newPriority = 1;
                        cmdUpdatePri.Text = "Pri: 1";
                    }
                }

                // Rows are matched by title, so only the first row with that title gets the new
                // priority.
                for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                {
                    if (string.Compare(lblSongTitle.Text, myActivity.nowPlayingSongs[i]["SongTitle"].ToString()) == 0)
                    {
                        myActivity.nowPlayingSongs[i]["Priority"] = newPriority;
                        myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                        myActivity.saveDataFiles();
                        break;
                    }
                }

                // haveDeletedItem false makes the method find the current title from the pointer,
                // which is one past the current slot.
                updateNowPlayingShuffleIndexList(false, null);
            };
            // updateButtonState shows this only for a playlist in shuffle mode.
            cmdUpdatePri.Visibility = ViewStates.Invisible;

            lblSongTitle = view.FindViewById<TextView>(Resource.Id.lblSongTitle);
            subtitle = view.FindViewById<TextView>(Resource.Id.songSubTitle);

            // Acts only when the playback state really changes. The skip states move the
            // activity's pointer and songs without touching the labels, and the labels are then
            // set from the session metadata instead.
            StatusChanged += (object sender, EventArgs e) =>
            {
                int newState = binder.GetMediaPlayerService().mediaControllerCompat.PlaybackState.State;
                if (newState == lastState)
                {
                    return;
                }
                // Recorded before any work, so a repeat of the same state, such as a second
                // StateSkippingToNext, is ignored until some other state has arrived in between.
                lastState = newState;

                updateButtonState();

                if (newState == PlaybackStateCompat.StateSkippingToNext)
                {
                    // setTitles false: the labels are set from the metadata below, not from the
                    // row.
                    updateNextSong(false);
                }
                else
                {
                    if (newState == PlaybackStateCompat.StateSkippingToPrevious)
                    {
                        updatePreviousSong(false);
                    }
                }

                // Without metadata the labels and saved state stay as they were until a later
                // event.
                var metadata = binder.GetMediaPlayerService().mediaControllerCompat.Metadata;
                if (metadata != null)
                {
                    Activity.RunOnUiThread(() =>
                    {

                        lblSongTitle.Text = metadata.GetString(MediaMetadataCompat.MetadataKeyTitle);
                            subtitle.Text = metadata.GetString(MediaMetadataCompat.MetadataKeyArtist);
                            playpause.Selected = binder.GetMediaPlayerService().mediaControllerCompat.PlaybackState.State == PlaybackStateCompat.StatePlaying ? true : false;
                            if (cmdUpdatePri.Visibility == ViewStates.Visible)
                                setPriButton();

                            myActivity.SavedState.Tables["CurState"].Rows[0]["Song"] = lblSongTitle.Text;
                            myActivity.SavedState.WriteXml(myActivity.ssFile);
                        }
                    );
                }
            };

            // Reopens the artist, album or playlist stored in CurState, starting at its saved song
            // and shuffle mode.
            setSavedState();//restore the last played selection from the saved state
            
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the log write does
            // not run on the UI thread.
            ETimer = new System.Timers.Timer();//this timer writes errors collected by MediaPlayerService to the log file
            ETimer.Elapsed += new System.Timers.ElapsedEventHandler(ETimer_Elapsed); 
            ETimer.Interval = 5000;
            ETimer.Enabled = true;

            return view;
        }

        /// <summary>
        /// The timer and the handlers that OnCreateView made for this view go with it; the next
        /// OnCreateView makes them again.
        /// </summary>
        public override void OnDestroyView()
        {
            // The timer must be disposed here because OnCreateView creates a new one, and an old
            // one left running would keep writing.
            ETimer.Dispose();
            StatusChanged = null;
            CoverReloaded = null;
            Playing = null;
            Buffering = null;
            base.OnDestroyView();
        }

        /// <summary>
        /// Reads binder and myActivity.logFile without checks, so it relies on the service being
        /// connected by the first tick, 5 seconds after the view is built.
        /// </summary>
        private void ETimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The buffer is taken and emptied in one step, so text that the service adds after
            // that is written on the next tick.
            if (binder.GetMediaPlayerService().errorLog.Length > 0)
            {
                System.IO.File.AppendAllText(myActivity.logFile, System.Threading.Interlocked.Exchange(ref binder.GetMediaPlayerService().errorLog, ""));
            }
        }

        /// <summary>
        /// When shuffle is turned on, the order is rebuilt around the current song. When it is
        /// turned off, nowPlayingList becomes 0..n-1 and playback restarts at the first row. The
        /// mode is saved in both cases.
        /// </summary>
        private void updateShuffleButton()
        {
            try
            {
                if (btnShuffle.Checked)//shuffle checked
                {
                    updateNowPlayingShuffleIndexList(false, null);
                    myActivity.SavedState.Tables["CurState"].Rows[0]["Shuffle"] = true;
                    myActivity.SavedState.WriteXml(myActivity.ssFile);
                }
                else
                {
                    myActivity.nowPlayingList.Clear();//non-shuffle playing requires nowPlayingSongIndex to reflect what the actual nowPlayingSongs index
                                                      //will be during shuffle play - building nowPlayingList sequentially will cause nowPlayingByIndex to reflect
                                                      //segments of the nowPlayingSongs list - when we aren't shuffling these lists need to be identical
                    for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                    {
                        myActivity.nowPlayingList.Add(i);
                    }

                    // Example with 3 songs: the pointer is set to 0, so nowPlayingIndex is 0 and
                    // the pointer becomes 1, and the current and next songs are rows 0 and 1. With
                    // a single song the pointer wraps to 0, so current and next are the same row.
                    myActivity.nowPlayingSongIndex = 0;//force to 0 so get next song will play the first playlist song

                    int nowPlayingIndex = myActivity.nowPlayingSongIndex++;
                    if (myActivity.nowPlayingSongIndex >= myActivity.nowPlayingSongs.Length)
                    {
                        myActivity.nowPlayingSongIndex = 0;
                    }
                    int nextPlayingIndex = myActivity.nowPlayingSongIndex;

                    // SetSongUrls receives titles here, not paths. The slots are mapped through
                    // nowPlayingList, which here is the same as the row index.
                    myActivity.SetSongUrls(myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["SongTitle"].ToString(),
                        myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nextPlayingIndex]]["SongTitle"].ToString());

                    myActivity.setNowPlaying();
                    myActivity.SavedState.Tables["CurState"].Rows[0]["Shuffle"] = false;
                    myActivity.SavedState.WriteXml(myActivity.ssFile);
                }
            }

            catch (Exception execStThr1)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateShuffleButton : " + execStThr1.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Steps the play order back one song. The activity's next becomes the old current and
        /// current becomes the old previous. The pointer moves back with wrap-around, and a new
        /// previous song is read two slots behind the pointer, because the pointer stays one past
        /// the current slot.
        /// </summary>
        private void updatePreviousSong(bool setTitles)
        {
            try
            {
                myActivity.nextAlbumArt = myActivity.curAlbumArt;//If we have skipped forward to the next track, but then choose to go 
                myActivity.nextPlayingSong = myActivity.curPlayingSong;// back to the previous song, the next song needs to be the old current song
                myActivity.curPlayingSong = myActivity.prevPlayingSong;//And the current song needs to be the previous song
                myActivity.curAlbumArt = myActivity.prevAlbumArt;

                // The pointer wraps from 0 to the last slot, so stepping back from the first song
                // reaches the end of the order.
                if (myActivity.nowPlayingSongIndex == 0)
                    myActivity.nowPlayingSongIndex = myActivity.nowPlayingSongs.Length - 1;
                else
                    myActivity.nowPlayingSongIndex--;//setSongUrls is based on the nowPlayingSongs Index - to get the prev song we need to decrement the index

                int prevPosition;

                // Example with 5 songs: pointer 2 means the current slot is 1 and the previous
                // slot is 0. Pointer 0 means current is slot 4 and previous is 3, which is
                // Length-2. Pointer 1 means current is slot 0 and previous is 4, which is
                // Length-1.
                if (myActivity.nowPlayingSongIndex == 0)
                {
                    prevPosition = myActivity.nowPlayingSongs.Length - 2;
                }
                else
                {
                    if (myActivity.nowPlayingSongIndex == 1)
                        prevPosition = myActivity.nowPlayingSongs.Length - 1;
                    else
                        prevPosition = myActivity.nowPlayingSongIndex - 2;
                }


                myActivity.prevPlayingSong = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[prevPosition]]["Path"].ToString();
                myActivity.prevAlbumArt = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[prevPosition]]["AlbumArt"].ToString();

                //since we have gone back one song, we need to update the previous song because when we set next and prev to the mediaplayerservice
                //next becomes null and prev is current situation - so next never gets updated
                binder.GetMediaPlayerService().setPrevSong(myActivity.prevPlayingSong, myActivity.prevAlbumArt);

                // prevPosition+1, wrapped at Length, is the slot of the new current song, so the
                // labels and cover are read from it.
                if (setTitles)
                {
                    prevPosition++;
                    if (prevPosition == myActivity.nowPlayingSongs.Length)
                        prevPosition = 0;

                    if (myActivity.curPlayingSong == null) //this gets called from the FolderBrowser when the first song plays!
                    {
                        myActivity.curPlayingSong = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[prevPosition]]["Path"].ToString();
                        myActivity.curAlbumArt = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[prevPosition]]["AlbumArt"].ToString();
                    }

                    // The labels come from the row rather than from session metadata, because the
                    // service has not started this song yet.
                    lblSongTitle.Text = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[prevPosition]]["SongTitle"].ToString();
                    subtitle.Text = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[prevPosition]]["Artist"].ToString();
                    cover.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeFile(myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[prevPosition]]["AlbumArt"].ToString()));
                }
            }

            catch (Exception eupdatePrevSng)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updatePreviousSong : " + eupdatePrevSng.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Advances the play order one song. The slot under the pointer becomes current, the
        /// pointer moves on with wrap-around and its new slot becomes next. Example with 4 songs
        /// and pointer 3: current is slot 3, the pointer wraps to 0, and next is slot 0.
        /// </summary>
        private void updateNextSong(bool setTitles)
        {
            try
            {
                int nowPlayingIndex = myActivity.nowPlayingSongIndex++;
                if (myActivity.nowPlayingSongIndex >= myActivity.nowPlayingSongs.Length)
                {
                    myActivity.nowPlayingSongIndex = 0;
                }
                int nextPlayingIndex = myActivity.nowPlayingSongIndex;

                myActivity.SetSongUrls(myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["SongTitle"].ToString(),
                    myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nextPlayingIndex]]["SongTitle"].ToString());

                // The activity's current and next paths go to the service after SetSongUrls has
                // been called with the two titles.
                binder.GetMediaPlayerService().setNextSong(myActivity.curPlayingSong, myActivity.curAlbumArt, myActivity.nextPlayingSong,
                    myActivity.nextAlbumArt);

                if (setTitles)
                {
                    lblSongTitle.Text = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["SongTitle"].ToString();
                    subtitle.Text = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["Artist"].ToString();
                    cover.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeFile(myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["AlbumArt"].ToString()));
                }

                // The saved song is written whether or not the labels are changed.
                myActivity.SavedState.Tables["CurState"].Rows[0]["Song"] = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["SongTitle"].ToString();
                myActivity.SavedState.WriteXml(myActivity.ssFile);
            }

            catch (Exception eupdateNextSng)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateNextSong : " + eupdateNextSng.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Reads the state on the calling thread and applies it on the UI thread. The toggle is
        /// checked only while Playing. Remove shows for any state above Stopped, such as Paused,
        /// Playing, buffering or skipping. The priority button shows only for a playlist with
        /// shuffle on.
        /// </summary>
        private void updateButtonState()
        {
            try
            {
                int tmp = binder.GetMediaPlayerService().mediaControllerCompat.PlaybackState.State;

                Activity.RunOnUiThread(() =>
                {

                    if (tmp == PlaybackStateCompat.StatePlaying)//pause
                    {
                        playpause.Checked = true;
                    }
                    else
                    {
                        playpause.Checked = false;
                    }

                    // Stopped and None are the states at or below StateStopped, so the button
                    // hides when nothing is loaded.
                    if (tmp > PlaybackStateCompat.StateStopped)
                    {
                        cmdRemove.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        cmdRemove.Visibility = ViewStates.Invisible;
                    }

                    // For a playlist above Stopped with shuffle off, the priority button keeps
                    // whatever visibility it had before.
                    if (tmp > PlaybackStateCompat.StateStopped && myActivity.nowPlayingIsPlaylist)
                    {
                        if (btnShuffle.Checked)
                            cmdUpdatePri.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        cmdUpdatePri.Visibility = ViewStates.Invisible;
                    }
                }
                );
            }
            catch (Exception eupdateBtnState)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateButtonState : " + eupdateBtnState.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Left empty, so a configuration change starts no work in this fragment.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
        }

        /// <summary>
        /// Row 0 of CurState holds Type, Name, Song and Shuffle. The text "null" in Type means
        /// nothing is saved. An unknown Type does nothing, and a Shuffle value that is not a bool
        /// throws and is only logged.
        /// </summary>
        public void setSavedState()
        {
            try
            {
                if (string.Compare("null", myActivity.SavedState.Tables["CurState"].Rows[0]["Type"].ToString()) != 0)//type will be empty if savedstate table is not populated
                {
                    string type = myActivity.SavedState.Tables["CurState"].Rows[0]["Type"].ToString();
                    string name = myActivity.SavedState.Tables["CurState"].Rows[0]["Name"].ToString();
                    string song = myActivity.SavedState.Tables["CurState"].Rows[0]["Song"].ToString();
                    bool startShuffle = (bool)myActivity.SavedState.Tables["CurState"].Rows[0]["Shuffle"];


                    if (string.Compare("Artist", type) == 0)
                    {
                        // The third argument, true, is passed the same way to all three of the
                        // activity's starters, together with the saved song title.
                        myActivity.artistPlaylist(name, startShuffle, true, song);
                    }
                    else if (string.Compare("Album", type) == 0)
                    {
                        myActivity.albumPlaylist(name, startShuffle, true, song);
                    }
                    else if (string.Compare("Playlist", type) == 0)
                    {
                        myActivity.PlayPlaylist(name, startShuffle, true, song);
                    }
                }
            }
            catch(Exception ex)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": setSavedState : " + ex.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// For a playlist, rmDialogFrag asks whether to remove the song from the playlist or from
        /// the library, and its DialogClosed leads to the confirmation. Outside a playlist,
        /// npRemoveType 1 chooses library removal directly.
        /// </summary>
        public void getRemoveChoice()
        {
            if (myActivity.nowPlayingIsPlaylist)//user will choose to remove from playlist or all
            {
                Android.Support.V4.App.FragmentTransaction ft = FragmentManager.BeginTransaction();
                // Any earlier dialog with the tag "rmDialog" is removed in the same transaction,
                // so only one is shown.
                Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("rmDialog");
                if (prev != null)
                {
                    ft.Remove(prev);
                }
                ft.AddToBackStack(null);

                rmDialogFrag rmDialogFragment = rmDialogFrag.NewInstance(null);
                rmDialogFragment.DialogClosed += RenameFrag_DialogClosed;
                rmDialogFragment.Show(ft, "rmDialog");
            }
            else
            {
                myActivity.npRemoveType = 1;
                ValidateRemove();
            }
        }

        /// <summary>
        /// Closing the choice dialog always leads to the yes/no confirmation, whatever was picked;
        /// npRemoveType carries the choice.
        /// </summary>
        private void RenameFrag_DialogClosed(object sender, EventArgs e)
        {
            ValidateRemove();
        }

        /// <summary>
        /// Only the Yes button leads to a removal.
        /// </summary>
        private void ValidateRemove()
        {
            Android.App.AlertDialog.Builder removeDialog = new Android.App.AlertDialog.Builder(myActivity);
            removeDialog.SetTitle("Are you sure?");
            removeDialog.SetPositiveButton("Yes", HandlePositiveButtonClick);
            removeDialog.SetNegativeButton("No", HandleNegativeButtonClick);
            removeDialog.Show();
        }

        /// <summary>
        /// npRemoveType 0 removes the song from the current playlist; any other value removes it
        /// from the library. The title is saved before PlayNext moves playback on. The removal then
        /// runs on a background task, since removeFromPlaylist sleeps while it waits for the label
        /// to change.
        /// </summary>
        private async void HandlePositiveButtonClick(object sender, System.EventArgs e)
        {
            if (myActivity.npRemoveType == 0)
            {
                songToDelete = lblSongTitle.Text;
                await binder.GetMediaPlayerService().PlayNext();
                await System.Threading.Tasks.Task.Run(() =>
                {
                    removeFromPlaylist(songToDelete);
                });
            }
            else
            {
                songToDelete = lblSongTitle.Text;
                await binder.GetMediaPlayerService().PlayNext();
                await System.Threading.Tasks.Task.Run(() =>
                {
                    removeFromLibrary(songToDelete);
                });
            }
        }

        private void HandleNegativeButtonClick(object sender, System.EventArgs e)
        {
            return; //do nothing
        }

        /// <summary>
        /// Walks each artist, then their albums through Artist_Album, then their songs through
        /// Album_Song, and acts on the first song whose title matches. That song is taken out of
        /// every playlist, recorded as excluded, and deleted from the library. The method returns
        /// after one match, and does nothing if the title is not found.
        /// </summary>
        public void removeFromLibrary(string song)
        {
            try
            {
                for (int artNum = 0; artNum < myActivity.AllArtists.Tables["Artist"].Rows.Count; artNum++)
                {
                    DataRow[] albums = myActivity.AllArtists.Tables["Artist"].Rows[artNum].GetChildRows("Artist_Album");

                    for (int albNum = 0; albNum < albums.Length; albNum++)
                    {
                        DataRow[] songs = albums[albNum].GetChildRows("Album_Song");
                        for (int sngNum = 0; sngNum < songs.Length; sngNum++)
                        {
                            if (string.Compare(song, songs[sngNum]["SongTitle"].ToString()) == 0)
                            {
                                removeFromAllPlaylists(song);
                                // The three values fill an AllSongs row in column order: song
                                // title, album title, artist name.
                                object[] excludedItem = new object[3];
                                excludedItem[0] = song;
                                excludedItem[1] = albums[albNum]["AlbumTitle"];
                                excludedItem[2] = myActivity.AllArtists.Tables["Artist"].Rows[artNum]["Name"].ToString();
                                myActivity.AllExcludedFiles.Tables["AllSongs"].Rows.Add(excludedItem);
                                myActivity.AllExcludedFiles.WriteXml(myActivity.eFile);

                                // Delete only marks the row, so it stays in memory as a deleted
                                // row while the artist file is written.
                                songs[sngNum].Delete();
                                myActivity.AllArtists.WriteXml(myActivity.aFile);
                                // The play order is rebuilt so it stays consistent with the
                                // changed data.
                                updateCurrentPlayingSongList();
                                myActivity.saveDataFiles();
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception execRemLib)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": removeFromLibrary : " + execRemLib.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// With shuffle on, the weighted order is rebuilt around the song the pointer marks. With
        /// shuffle off, the order becomes 0..n-1 over the current nowPlayingSongs.
        /// </summary>
        public void updateCurrentPlayingSongList()
        {
            try
            {
                if (btnShuffle.Checked)
                {
                    updateNowPlayingShuffleIndexList(false, null);
                }
                else//straight linear play
                {
                    myActivity.nowPlayingList.Clear();
                    for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                    {
                        myActivity.nowPlayingList.Add(i);
                    }
                }
            }
            catch (Exception execUpdCurPlayList)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateCurrentPlayingSongList : " + execUpdCurPlayList.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Deletes, in each playlist, the first song row with the given title, then saves the
        /// playlists. Clearing and reloading from the file replaces the in-memory rows, so the
        /// deleted rows no longer appear in any later GetChildRows.
        /// </summary>
        public void removeFromAllPlaylists(string songTitle)
        {
            try
            {
                for (int plNum = 0; plNum < myActivity.AllPlaylists.Tables["Playlist"].Rows.Count; plNum++)
                {
                    DataRow[] plSongs = myActivity.AllPlaylists.Tables["Playlist"].Rows[plNum].GetChildRows("Playlist_Song");

                    for (int plSongNum = 0; plSongNum < plSongs.Length; plSongNum++)
                    {
                        if (string.Compare(songTitle, plSongs[plSongNum]["SongTitle"].ToString()) == 0)
                        {
                            plSongs[plSongNum].Delete();
                            break;
                        }
                    }
                }

                myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                myActivity.saveDataFiles();
                myActivity.AllPlaylists.Clear();
                myActivity.AllPlaylists.ReadXml(myActivity.pFile);
            }
            catch (Exception execRemAllPlaylists)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": removeFromAllPlaylists : " + execRemAllPlaylists.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Waits for playback to move off the song, then remembers the new current title. It
        /// deletes the first matching row from the playing playlist, saves and reloads, and reads
        /// nowPlayingSongs again from the playlist at nowPlayingListIndex. After that the order and
        /// the service's current, next and previous songs are set up again.
        /// </summary>
        public void removeFromPlaylist(string song)
        {
            string curPlayingSong = "";
            int curPlayingSongIndex = 0;
            int waits = 0;

            try
            {
                /*NOTE - at this point, we will have already run the HandlePositiveButtonClick method, and we will be playing the next song
                  we need to make sure that we remove the right song - after we play next the first time, it may take time for the current playing song
                  to update - we want to wait for that event occur before we go any further*/
                do
                {
                    // The label changes only when the StatusChanged or Playing handler writes a
                    // new title; this loop polls it from the background task.
                    System.Threading.Thread.Sleep(100);
                } while (string.Compare(lblSongTitle.Text, song) == 0 && ++waits < 20);//wait up to 2 s until the song changes - a next song with the same title never changes it
                curPlayingSong = lblSongTitle.Text;//we will want to reset the nowPlaying pointer after the removal

                // If no row has the title, curPlayingSongIndex stays 0 and the list is left as it
                // was.
                for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                {
                    if (string.Compare(song, myActivity.nowPlayingSongs[i]["SongTitle"].ToString()) == 0)
                    {
                        curPlayingSongIndex = i;
                        myActivity.nowPlayingSongs[i].Delete();
                        myActivity.AllPlaylists.WriteXml(myActivity.pFile);
                        myActivity.saveDataFiles();
                        myActivity.AllPlaylists.Clear();
                        myActivity.AllPlaylists.ReadXml(myActivity.pFile);
                        // The reload replaces all rows, so rows fetched before it would belong to
                        // the cleared data. They are read again here.
                        myActivity.nowPlayingSongs = myActivity.AllPlaylists.Tables["Playlist"].Rows[myActivity.nowPlayingListIndex].GetChildRows("Playlist_Song");//recreate nowPlayingSongs list
                        break;
                    }
                }

                if (btnShuffle.Checked)//need to resync the shuffle indexes
                {
                    // haveDeletedItem true makes the method search for the passed title instead of
                    // working it out from the pointer.
                    updateNowPlayingShuffleIndexList(true, curPlayingSong);
                }
                else//straight linear play
                {
                    // A linear list is always 0..n-1, so dropping its last entry leaves 0..n-2 for
                    // the shorter song array.
                    myActivity.nowPlayingList.RemoveAt(myActivity.nowPlayingList.Count - 1);

                    int curSongPos, nextSongPos, prevSongPos;
                    // After the deletion, the song that followed the removed row has moved into
                    // its index, so that index is now the current one. Example: removing row 2 of
                    // 5 leaves 4 rows, with current at 2, next at 3 and previous at 1. Removing
                    // row 4 gives current 0, next 1 and previous 3.
                    curSongPos = curPlayingSongIndex;
                    // After the last song the list goes on from its first.
                    if (curSongPos >= myActivity.nowPlayingSongs.Length)
                        curSongPos = 0;
                    nextSongPos = curSongPos + 1;
                    if (nextSongPos >= myActivity.nowPlayingSongs.Length)
                        nextSongPos = 0;
                    // The pointer stays one past the current song.
                    myActivity.nowPlayingSongIndex = nextSongPos;
                    if (curSongPos == 0)
                        prevSongPos = myActivity.nowPlayingList.Count - 1;
                    else
                        prevSongPos = curPlayingSongIndex - 1;
                    // The linear list is the identity, so these positions index nowPlayingSongs
                    // directly, without going through nowPlayingList.
                    myActivity.curPlayingSong = myActivity.nowPlayingSongs[curSongPos]["Path"].ToString();
                    myActivity.curAlbumArt = myActivity.nowPlayingSongs[curSongPos]["AlbumArt"].ToString();
                    myActivity.nextPlayingSong = myActivity.nowPlayingSongs[nextSongPos]["Path"].ToString();
                    myActivity.nextAlbumArt = myActivity.nowPlayingSongs[nextSongPos]["AlbumArt"].ToString();
                    myActivity.prevPlayingSong = myActivity.nowPlayingSongs[prevSongPos]["Path"].ToString();
                    myActivity.prevAlbumArt = myActivity.nowPlayingSongs[prevSongPos]["AlbumArt"].ToString();

                    binder.GetMediaPlayerService().setNextSong(myActivity.curPlayingSong, myActivity.curAlbumArt,
                                                               myActivity.nextPlayingSong, myActivity.nextAlbumArt);//this causes curPlaying to get reloaded and PlayNewSong to get called!
                    binder.GetMediaPlayerService().setPrevSong(myActivity.prevPlayingSong, myActivity.prevAlbumArt);

                    myActivity.SavedState.Tables["CurState"].Rows[0]["Song"] = myActivity.nowPlayingSongs[curSongPos]["SongTitle"].ToString();
                    myActivity.SavedState.WriteXml(myActivity.ssFile);
                }
            }
            catch (Exception execReaPlayLst)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": removeFromPlaylist : " + execReaPlayLst.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Finds the priority of the first row whose title matches the label, using 1 if none
        /// matches, and updates the button text. For priorities 1 to 3 the text ends as "Pri: N"
        /// whatever it was before.
        /// </summary>
        public void setPriButton()
        {
            try
            {
                int curPlayingPri = 1;
                for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                {
                    if (string.Compare(lblSongTitle.Text, myActivity.nowPlayingSongs[i]["SongTitle"].ToString()) == 0)
                    {
                        curPlayingPri = (int)myActivity.nowPlayingSongs[i]["Priority"];
                        break;
                    }
                }

                // The nested checks change the text only when it differs from the row's priority.
                if (string.Compare(cmdUpdatePri.Text, "Pri: 1") == 0)
                {
                    if (curPlayingPri != 1)
                    {
                        if (curPlayingPri == 2)
                            cmdUpdatePri.Text = "Pri: 2";
                        else
                            cmdUpdatePri.Text = "Pri: 3";
                    }
                }
                else
                {
                    if (string.Compare(cmdUpdatePri.Text, "Pri: 2") == 0)
                    {
                        if (curPlayingPri != 2)
                        {
                            if (curPlayingPri == 1)
                                cmdUpdatePri.Text = "Pri: 1";
                            else
                                cmdUpdatePri.Text = "Pri: 3";
                        }
                    }
                    else
                    {
                        if (curPlayingPri != 3)
                        {
                            if (curPlayingPri == 1)
                                cmdUpdatePri.Text = "Pri: 1";
                            else
                                cmdUpdatePri.Text = "Pri: 2";
                        }
                    }
                }
            }

            catch (Exception execSetPriBtn)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": setPriButton : " + execSetPriBtn.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Rebuilds the play order after a shuffle toggle, a priority change or a deletion, and
        /// finds the current song in it. If haveDeletedItem is false, the current title is read
        /// from the slot before the pointer, with slot 0 wrapping to the last slot. If it is true,
        /// the title that was passed in is used. The pointer is then set one past that song and the
        /// next song is worked out.
        /// </summary>
        public void updateNowPlayingShuffleIndexList(bool haveDeletedItem, string curPlayingSong)
        {
            string curPlayingSongTitle = curPlayingSong;//this will be the most common way to updateSongIndex - we will be passing in our currentPlayingSongTitle
                                                        //ie - song selection changed, or user added/deleted song from playlist - updateSongIndex happened ahead
                                                        //of updateTitles, so we couldn't use lblSongTitle.Text

            int nextPlayingIndex, nowPlayingIndex;
            try
            {
                if (!haveDeletedItem)//nowPlaying has been shuffled to position - our nowPlayingSongIndex is the LAST song played
                                     //so we need to get the currentPlayingSongTitle
                {
                    // The pointer is one past the current slot, so the current song is at
                    // pointer-1. If the pointer is 0, the current song is in the last slot.
                    if (myActivity.nowPlayingSongIndex == 0)
                        curPlayingSongTitle = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[myActivity.nowPlayingSongs.Length - 1]]["SongTitle"].ToString();
                    else
                        curPlayingSongTitle = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[myActivity.nowPlayingSongIndex - 1]]["SongTitle"].ToString();
                }

                //time to create the new nowPlayingList - this method will ONLY get run when there is an update to the existing nowPlayingSongList
                //either deletion, priority update, or new shuffle was selected
                //This method, will ONLY update the sequencing of what's already in the nowPlayingSong array

                if (!myActivity.nowPlayingIsPlaylist)//create priority 1 shuffled array (library selection)
                {
                    // A library selection is not weighted: each row index appears once before the
                    // array is handed to CreateRandomArray.
                    int[] newPriOne = new int[myActivity.nowPlayingSongs.Length];

                    for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                    {
                        newPriOne[i] = i;
                    }

                    myActivity.CreateRandomArray(newPriOne);
                }
                else//priority playlist
                {
                    // A playlist is weighted: a song with priority N adds N copies of its index.
                    // Example: priorities 1, 3, 2 give 0, 1, 1, 1, 2, 2, so higher priorities fill
                    // more slots.
                    System.Collections.ArrayList newArray = new System.Collections.ArrayList();

                    for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                    {
                        int priority;
                        try
                        {
                            // A missing priority becomes an empty string, which fails to convert
                            // and falls back to priority 1 with a log entry.
                            priority = System.Convert.ToInt16(myActivity.nowPlayingSongs[i]["Priority"].ToString());
                        }
                        catch (Exception execConvPri)
                        {
                            priority = 1;
                            if (myActivity != null && myActivity.logFile != null)
                            {
                                string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateNowPlayingShuffleIndexList : " + execConvPri.ToString() + "\n";
                                System.IO.File.AppendAllText(myActivity.logFile, logString);
                            }
                        }
                        switch (priority)
                        {
                            case 1:
                            // Priority 1 shares its branch with every value outside 2 and 3, so
                            // such a song gets one slot.
                            default:
                                newArray.Add(i);
                                break;
                            case 2:
                                newArray.Add(i);
                                newArray.Add(i);
                                break;
                            case 3:
                                newArray.Add(i);
                                newArray.Add(i);
                                newArray.Add(i);
                                break;
                        }
                    }

                    int[] newPri = (int[])newArray.ToArray(typeof(int));

                    myActivity.CreateRandomArray(newPri);
                }

                // If the title is not found, playback starts from slot 0.
                myActivity.nowPlayingSongIndex = 0;//start shuffle playback at beginning of the new shuffled order

                //time to get next/curr song positions from song title
                for (int i = 0; i < myActivity.nowPlayingSongs.Length; i++)
                {
                    // The search, and the wrap-around below it, use nowPlayingSongs.Length as the
                    // number of slots.
                    if (string.Compare(curPlayingSongTitle, myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[i]]["SongTitle"].ToString()) == 0)
                    {
                        myActivity.nowPlayingSongIndex = i;
                        break;
                    }
                }

                // The slot under the pointer becomes current and the pointer moves on, in the same
                // way as in updateNextSong.
                nowPlayingIndex = myActivity.nowPlayingSongIndex++;
                if (myActivity.nowPlayingSongIndex >= myActivity.nowPlayingSongs.Length)
                {
                    myActivity.nowPlayingSongIndex = 0;
                }
                nextPlayingIndex = myActivity.nowPlayingSongIndex;

                myActivity.SetSongUrls(myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["SongTitle"].ToString(),
                                       myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nextPlayingIndex]]["SongTitle"].ToString());

                // The service gets the current and next paths as they are on the activity after
                // SetSongUrls.
                binder.GetMediaPlayerService().setNextSong(myActivity.curPlayingSong, myActivity.curAlbumArt, myActivity.nextPlayingSong, myActivity.nextAlbumArt);

                myActivity.SavedState.Tables["CurState"].Rows[0]["Song"] = myActivity.nowPlayingSongs[(int)myActivity.nowPlayingList[nowPlayingIndex]]["SongTitle"].ToString();
                myActivity.SavedState.WriteXml(myActivity.ssFile);
            }

            catch (Exception execUpdShfLst)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": updateNowPlayingShuffleIndexList : " + execUpdShfLst.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// The activity's current and next songs are passed to the service first, so Play starts
        /// the selected song. If a player exists and is playing, playback pauses; in every other
        /// case Play is called.
        /// </summary>
        public async void PlayPauseSong()
        {
            try
            {
                binder.GetMediaPlayerService().setNextSong(myActivity.curPlayingSong, myActivity.curAlbumArt, myActivity.nextPlayingSong, myActivity.nextAlbumArt);

                if (binder.GetMediaPlayerService().mediaPlayer != null && binder.GetMediaPlayerService().MediaPlayerState == PlaybackStateCompat.StatePlaying)
                {
                    await binder.GetMediaPlayerService().Pause();
                }
                else
                {
                    await binder.GetMediaPlayerService().Play();
                }
            }

            catch (Exception execPlayBack)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": PlayPauseSong : " + execPlayBack.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// After the activity's current and next songs are passed on, the service starts playing if
        /// it has no player yet, and otherwise calls PlayNext.
        /// </summary>
        public async void PlayNewSong()
        {
            try
            {
                binder.GetMediaPlayerService().setNextSong(myActivity.curPlayingSong, myActivity.curAlbumArt, myActivity.nextPlayingSong, myActivity.nextAlbumArt);

                if (binder.GetMediaPlayerService().mediaPlayer == null)
                {
                    await binder.GetMediaPlayerService().Play();
                }
                else
                {
                    await binder.GetMediaPlayerService().PlayNext();
                }
            }

            catch (Exception execPlayNew)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": PlayNewSong : " + execPlayNew.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        /// <summary>
        /// Milliseconds are shown as m:ss, or as h:mm:ss from one hour up. Example: 65000 gives
        /// "1:05", and 3725000 gives "1:02:05".
        /// </summary>
        private string GetFormattedTime(int value)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(value);

            if (time.Hours > 0)
                return string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
            else
                return string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Bind.AutoCreate starts the service if it is not running. The connection callback comes
        /// later, so binder stays null until OnServiceConnected runs.
        /// </summary>
        private void InitilizeMedia()
        {
            try
            {
                mediaPlayerServiceIntent = new Intent(Activity, typeof(Services.MediaPlayerService));
                mediaPlayerServiceConnection = new MediaPlayerServiceConnection(this);
                Activity.BindService(mediaPlayerServiceIntent, mediaPlayerServiceConnection, Bind.AutoCreate);
            }

            catch (Exception initMedia)
            {
                if (myActivity != null && myActivity.logFile != null)
                {
                    string logString = DateTime.Now.ToShortDateString() + ":" + DateTime.Now.ToShortTimeString() + ": InitilizeMedia : " + initMedia.ToString() + "\n";
                    System.IO.File.AppendAllText(myActivity.logFile, logString);
                }
            }
        }

        //MediaPlayerServiceConnection class - when we bind to our MediaPlayerService, we will return a connection to the service - we will access the service
        //through this connection using the events/methods here
        //The binder previously used returned an instance of MediaPlayerService - we MUST load the bound service this way, or we get the unsetObjectException
        //when we try to access methods of the service
        //The binder will return a for the class MediaServiceConnection over our mediaPlayerServiceIntent (the bound service)  
        private class MediaPlayerServiceConnection : Java.Lang.Object, IServiceConnection
        {
            /// <summary>
            /// The fragment whose binder, isBound and events this connection fills and raises.
            /// </summary>
            NowPlaying instance;
            public MediaPlayerServiceConnection(NowPlaying mediaPlayer)
            {
                instance = mediaPlayer;
            }

            /// <summary>
            /// Acts only when the binder is the service's own binder type. It stores the binder,
            /// then relays the service's four events to the fragment's events of the same names.
            /// Each relay checks for null because OnDestroyView clears those events, so service
            /// events that arrive between views are dropped.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                if (service is Services.MediaPlayerServiceBinder)
                {
                    var mediaPlayerServiceBinder = (Services.MediaPlayerServiceBinder)service;
                    instance.binder = mediaPlayerServiceBinder;
                    instance.isBound = true;


                    mediaPlayerServiceBinder.GetMediaPlayerService().CoverReloaded += (object sender, EventArgs e) =>
                    {
                        if (instance.CoverReloaded != null)
                        {
                            instance.CoverReloaded(sender, e);
                        }
                    };

                    mediaPlayerServiceBinder.GetMediaPlayerService().StatusChanged += (object sender, EventArgs e) =>
                    {
                        if (instance.StatusChanged != null)
                        {
                            instance.StatusChanged(sender, e);
                        }
                    };

                    mediaPlayerServiceBinder.GetMediaPlayerService().Playing += (object sender, EventArgs e) =>
                    {
                        if (instance.Playing != null)
                        {
                            instance.Playing.Invoke(sender, e);
                        }
                    };

                    mediaPlayerServiceBinder.GetMediaPlayerService().Buffering += (object sender, EventArgs e) =>
                    {
                        if (instance.Buffering != null)
                        {
                            instance.Buffering.Invoke(sender, e);
                        }
                    };
                }
            }

            /// <summary>
            /// Clears only isBound; the old binder stays in place.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                instance.isBound = false;
            }
        }
    }
}
