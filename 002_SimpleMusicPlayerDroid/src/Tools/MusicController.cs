/*
 * Wraps Android's MediaPlayer behind the shared IMusicPlayer interface and registers it with the
 * Xamarin.Forms DependencyService. PrepareAudio has to run first, because it creates or resets the
 * player and loads the song file. Until then Play, Pause, Stop and SkipTo do nothing, since
 * IsReady checks only for a player. Play, Pause and Stop each send PlayerService an intent with an
 * action string alongside the player call, and switch a partial wake lock on or off. When the
 * player reports that a song has finished, the Completion event is raised.
 */
using System;
using Android.Media;
using Android.Content;
using Android.App;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Tools;
using Android.OS;
using Android.Util;
using Android.Support.V4.Media.Session;
using Android.Support.V4.Media;

[assembly: Xamarin.Forms.Dependency(typeof(SimpleMusicPlayer.Droid.Tools.MusicController))]

namespace SimpleMusicPlayer.Droid.Tools
{
	public class MusicController : IMusicPlayer
	{
		/// <summary>
		/// Null until the first PrepareAudio and again after Release.
		/// </summary>
		private MediaPlayer player;
		private Song _currentSong;
		/// <summary>
		/// Records whether wakeLock is held, so repeated Play or Pause calls acquire or release it
		/// only once.
		/// </summary>
		private bool wakeModeIsOn;
		/// <summary>
		/// Created on the first SetWakeMode transition and reused afterwards.
		/// </summary>
		private PowerManager.WakeLock wakeLock;
		private static readonly string TAG = "MusicController";
		/// <summary>
		/// Factor applied to both channels while ducked, so 0.2 plays at a fifth of full volume.
		/// </summary>
		private const float VolumeDuck = 0.2f;
		private const float VolumeNormal = 1.0f;
		private Intent startServiceIntent;
		private Intent stopServiceIntent;
		private Intent onPlayIntent;
		private Intent onPauseIntent;
		private Intent onStopIntent;

		/// <summary>
		/// Builds the five intents once, all aimed at PlayerService and told apart only by their
		/// action string. Each call then reuses the same Intent object.
		/// </summary>
		public MusicController()
		{
			startServiceIntent = new Intent(global::Android.App.Application.Context, typeof(Services.PlayerService)); // SERVICE
			startServiceIntent.SetAction("START_SERVICE");

			stopServiceIntent = new Intent(global::Android.App.Application.Context, typeof(Services.PlayerService));
			stopServiceIntent.SetAction("STOP_SERVICE");

			onPlayIntent = new Intent(global::Android.App.Application.Context, typeof(Services.PlayerService));
			onPlayIntent.SetAction("ON_PLAY");

			onPauseIntent = new Intent(global::Android.App.Application.Context, typeof(Services.PlayerService));
			onPauseIntent.SetAction("ON_PAUSE");

			onStopIntent = new Intent(global::Android.App.Application.Context, typeof(Services.PlayerService));
			onStopIntent.SetAction("ON_STOP");
		}

		public Song CurrentSong
		{
			get { return _currentSong; }
		}

		public delegate void CompletionEventHandler(object obj, EventArgs args);
		/// <summary>
		/// Listeners attach here rather than to the MediaPlayer, so they stay subscribed when
		/// PrepareAudio resets the player.
		/// </summary>
		public event EventHandler Completion;

		protected virtual void OnCompletion()
		{
			Completion?.Invoke(this, EventArgs.Empty);
		}

		private void Player_Completion(object sender, EventArgs e)
		{
			OnCompletion();
		}

		public int CurrentPosition()
		{
			return player.CurrentPosition;
		}

		public bool IsPlaying()
		{
			if (player == null)
				return false;

			return player.IsPlaying;
		}

		/// <summary>
		/// The wake lock is taken and the service is told before playback starts, so the device
		/// stays awake from the first sample.
		/// </summary>
		public void Play()
		{
			if (IsReady())
			{
				SetWakeMode(true);

				Android.App.Application.Context.StartService(onPlayIntent); //SERVICE

				player.Start();
			}
		}

		/// <summary>
		/// Runs in the reverse order of Play: the service is notified, the player pauses, and only
		/// then is the lock dropped.
		/// </summary>
		public void Pause()
		{
			if (IsReady())
			{
				Android.App.Application.Context.StartService(onPauseIntent); //SERVICE

				player.Pause();

				SetWakeMode(false);
			}
		}

		public void Stop()
		{
			if (IsReady())
			{
				Android.App.Application.Context.StopService(onStopIntent); //SERVICE

				player.Stop();

				SetWakeMode(false);
			}
		}

		/// <summary>
		/// The song is stored before loading, so CurrentSong shows it even if loading throws. Java
		/// exceptions from SetDataSource and Prepare are rethrown as the matching .NET types,
		/// carrying the Java exception text. Prepare is synchronous, so the song is ready to play
		/// once this returns.
		/// </summary>
		public void PrepareAudio(Song song)
		{
			_currentSong = song;

			PrepareMediaPlayer();
			
			try
			{
				player.SetDataSource(_currentSong.FullFilePath);
				player.Prepare();

			}
			catch (Java.Lang.IllegalStateException exc)
			{
				throw new InvalidOperationException(exc.ToString());
			}
			catch (Java.IO.IOException exc)
			{
				throw new System.IO.IOException(exc.ToString());
			}
			catch (Java.Lang.IllegalArgumentException exc)
			{
				throw new ArgumentException(exc.ToString());
			}
			catch (Java.Lang.SecurityException exc)
			{
				throw new System.Security.SecurityException(exc.ToString());
			}
		}

		/// <summary>
		/// The first call creates the player and subscribes Player_Completion once. Later calls
		/// Reset the existing player back to its idle state, so a new data source can be set, and
		/// then apply partial wake mode again.
		/// </summary>
		private void PrepareMediaPlayer()
		{
			if (player == null)
			{				
				player = new MediaPlayer();
				player.SetWakeMode(global::Android.App.Application.Context, WakeLockFlags.Partial);				
				player.Completion += Player_Completion;
				
			}
			else
			{
				player.Reset();
				player.SetWakeMode(global::Android.App.Application.Context, WakeLockFlags.Partial);
			}
		}

		/// <summary>
		/// After this, Play, Pause, Stop and SkipTo do nothing until PrepareAudio creates a new
		/// player, so the wake lock is dropped here.
		/// </summary>
		public void Release()
		{				
			if (player != null)
			{
				player.Completion -= Player_Completion;
				player.Release();
				player = null;
			}
			SetWakeMode(false);
		}

		/// <summary>
		/// A seek in a player state that does not allow seeking is swallowed, and the position
		/// stays as it was.
		/// </summary>
		public void SkipTo(int msec)
		{
			if (IsReady())
			{
				try
				{
					player.SeekTo(msec);
				}
				catch (Java.Lang.IllegalStateException)
				{
				}
			}
		}

		public void VolumeToNormal()
		{
			player.SetVolume(VolumeNormal, VolumeNormal);
		}

		public void VolumeToDuck()
		{
			player.SetVolume(VolumeDuck, VolumeDuck);
		}

		private bool IsReady()
		{
			if (player != null)
				return true;

			return false;
		}

		/// <summary>
		/// Acts only on a change of state, so turning the lock on while it is on, or off while it
		/// is off, does nothing. This keeps each Acquire matched by exactly one Release.
		/// </summary>
		private void SetWakeMode(bool turnOn)
		{
			if (turnOn && wakeModeIsOn == false)
			{
				if (wakeLock == null)
				{
					PowerManager pm = (PowerManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService);
					wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, TAG);
				}

				wakeLock.Acquire();
				Log.Info(TAG, "WakeLock acquired");
				wakeModeIsOn = true;
			}
			else if (!turnOn && wakeModeIsOn == true)
			{
				if (wakeLock == null)
				{
					PowerManager pm = (PowerManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService);
					wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, TAG);
				}

				wakeLock.Release();

				Log.Info(TAG, "Wake Release");
				wakeModeIsOn = false;
			}
		}
	}
}
