/*
 * Launcher activity: it initializes Xamarin.Forms with itself and the saved state, then loads the
 * shared App, whose pages it then shows.
 */
using Android.App;
using Android.OS;

namespace SimpleMusicPlayer.Droid
{
    [Activity(Label = "SimpleMusicPlayer", Icon = "@mipmap/icon", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
