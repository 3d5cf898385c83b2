/*
 * A Xamarin.Forms view that only carries a chosen banner size from Sizes; it has no layout or
 * drawing code of its own.
 */
using Xamarin.Forms;

namespace SimpleMusicPlayer.Controls
{
    public class AdBanner : View
    {
        public Sizes Size { get; set; }

        public enum Sizes
        {
            Standardbanner,
            LargeBanner,
            MediumRectangle,
            FullBanner,
            Leaderboard,
            SmartBannerPortrait
        }
    }
}
