/*
 * Shows a mobile ad in place of the shared AdBanner control. When the renderer first gets an
 * element, it builds a native AdView, sets its size from the control's Size, reads the ad unit id
 * from a string resource, loads a plain request and makes the view the native control.
 */
using Android.Gms.Ads;
using Android.Runtime;
using Android.Widget;
using SimpleMusicPlayer.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using System;
using System.Text;

[assembly: ExportRenderer(typeof(SimpleMusicPlayer.Controls.AdBanner), typeof(AdBannerRenderer))]

namespace SimpleMusicPlayer.Droid.Renderers
{
    public class AdBannerRenderer : ViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            // Builds the ad view only on first attach, so reusing the renderer doesn't create a
            // second view or request.
            if (e.OldElement == null)
            {
                var adView = new AdView(this.Context);

                // The cast assumes the element is an AdBanner, as the ExportRenderer attribute
                // maps it.
                switch ((Element as Controls.AdBanner).Size)
                {
                    case Controls.AdBanner.Sizes.Standardbanner:
                        adView.AdSize = AdSize.Banner;
                        break;
                    case Controls.AdBanner.Sizes.LargeBanner:
                        adView.AdSize = AdSize.LargeBanner;
                        break;
                    case Controls.AdBanner.Sizes.MediumRectangle:
                        adView.AdSize = AdSize.MediumRectangle;
                        break;
                    case Controls.AdBanner.Sizes.FullBanner:
                        adView.AdSize = AdSize.FullBanner;
                        break;
                    case Controls.AdBanner.Sizes.Leaderboard:
                        adView.AdSize = AdSize.Leaderboard;
                        break;
                    case Controls.AdBanner.Sizes.SmartBannerPortrait:
                        adView.AdSize = AdSize.SmartBanner;
                        break;
                    // Sizes with no case here fall back to the standard banner.
                    default:
                        adView.AdSize = AdSize.Banner;
                        break;
                }

                adView.AdUnitId = Forms.Context.Resources.GetString(Resource.String.bannerAd);
                var adRequestBuilder = new AdRequest.Builder();
                
                // Loads the ad before the view is set as the native control.
                adView.LoadAd(adRequestBuilder.Build());
                SetNativeControl(adView);
            }
            
        }
    }
}
