/*
 * Code-behind for the main screen. The constructor publishes the page through a static reference,
 * creates a view model, adds a banner to the grid and binds to the view model. Button handlers
 * either push another page onto the navigation stack or flip paired visibility flags while passing
 * the new state to the view model. Appearing and disappearing events report the page status to the
 * view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SimpleMusicPlayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public static MainPage Current;
        public ViewModels.MainPageViewModel mainPageVM;
        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The static Current gives other code access to this page, and each newly built
            // MainPage replaces it.
            Current = this;
            mainPageVM = new ViewModels.MainPageViewModel();
            AddBanner();
            BindingContext = mainPageVM;
        }

        void AddBanner()
        {
            var banner = new BoxView();
            banner.Style = (Style)Application.Current.Resources["MenuBackground"];
            // Neither child is given a row or column, so both go into cell 0,0 and the ad banner,
            // added later, draws on top of this backdrop.
            mainGrid.Children.Add(banner);
            var adBanner = new Controls.AdBanner();
            adBanner.Size = Controls.AdBanner.Sizes.Standardbanner;
            mainGrid.Children.Add(adBanner);
        }

        void PickSongs_Clicked(object sender, System.EventArgs e)
        {
            PickSongs();
        }
        async void PickSongs()
        {
            var pickSongsView = new Views.PickSongsView();
            await Navigation.PushAsync(pickSongsView);
        }
        void SearchBT_Clicked(object sender, System.EventArgs e)
        {
            searchButton.IsVisible = !searchButton.IsVisible;
            searchButtonSelected.IsVisible = !searchButtonSelected.IsVisible;
            // This reads searchListView before the toggle below, so it passes true only when the
            // search list is about to be shown, and it must stay above that toggle.
            mainPageVM.SearchSong(!searchListView.IsVisible);
            songListView.IsVisible = !songListView.IsVisible;
            searchListView.IsVisible = !searchListView.IsVisible;
        }
        void ShuffleBT_Clicked(object sender, System.EventArgs e)
        {
            ShuffleBT.IsVisible = !ShuffleBT.IsVisible;
            ShuffleBTSelected.IsVisible = !ShuffleBTSelected.IsVisible;
            // Each press swaps which shuffle button is visible and inverts Shuffle, so the buttons
            // and the flag stay in step only if the two buttons start with opposite visibility.
            mainPageVM.Shuffle = !mainPageVM.Shuffle;
        }

        public void ClearList()
        {
            mainPageVM.ClearList();
        }
        async void Menu_Clicked(object sender, System.EventArgs e)
        {
            var optionMenuView = new Views.OptionMenuView();
            await Navigation.PushAsync(optionMenuView);
        }

        public void SetIsLoading(bool isLoading)
        {
            mainPageVM.IsRefreshing(isLoading);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model is told false when the page leaves view and true when it returns.
            mainPageVM.SetPageStatus(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            mainPageVM.SetPageStatus(true);
        }

        public void MoveToCurrent()
        {
            songListView.ScrollToCurrent();
        }
        public void MoveToCurrent(object item)
        {
            songListView.ScrollToCurrent(item);
        }
    }
}
