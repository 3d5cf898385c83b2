/*
 * Loads the XAML resources, then makes a NavigationPage around MainPage the app's first page, so
 * views can push pages onto it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
