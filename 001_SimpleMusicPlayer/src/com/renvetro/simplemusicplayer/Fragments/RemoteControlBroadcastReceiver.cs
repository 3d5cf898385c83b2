/*
 * Turns media button presses, such as those from a headset, into commands for MediaPlayerService.
 * It ignores anything but a key-down of a known media key, maps the key code to an action string,
 * and starts the service with that action.
 */
using System;

using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;

namespace com.renvetro.simplemusicplayer.Fragments
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionMediaButton })]
    public class RemoteControlBroadcastReceiver : BroadcastReceiver
    {
        // The receiver's Java class name as the Android runtime sees it.
        public String ComponentName
        {
            get { return Class.Name; }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != Intent.ActionMediaButton)
                return;

            var keyEvent = (KeyEvent)intent.GetParcelableExtra(Intent.ExtraKeyEvent);
            // Each press sends a down event and an up event; acting only on the down event gives
            // one command per press.
            if (keyEvent.Action != KeyEventActions.Down)
                return;

            var command = "com.xamarin.action.PLAY";
            switch (keyEvent.KeyCode)
            {
                // Play/pause and the headset hook both toggle, so a single-button headset can
                // start and pause playback.
                case Keycode.MediaPlayPause:
                case Keycode.Headsethook:
                    command = "com.xamarin.action.TOGGLEPLAYBACK";
                    break;
                case Keycode.MediaPlay:
                    command = "com.xamarin.action.PLAY";
                    break;
                case Keycode.MediaPause:
                    command = "com.xamarin.action.PAUSE";
                    break;
                case Keycode.MediaStop:
                    command = "com.xamarin.action.STOP";
                    break;
                case Keycode.MediaNext:
                    command = "com.xamarin.action.NEXT";
                    break;
                case Keycode.MediaPrevious:
                    command = "com.xamarin.action.PREVIOUS";
                    break;
                // Any other key returns here without starting the service.
                default:
                    return;
            }

            // The command travels as the intent action, which the service matches on; the intent
            // names the service, as Android 5 and later require for StartService.
            var serviceIntent = new Intent(context, typeof(Services.MediaPlayerService));
            serviceIntent.SetAction(command);
            context.StartService(serviceIntent);
        }

    }
}
