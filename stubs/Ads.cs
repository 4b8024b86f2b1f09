// Stand-in for Unity's ad SDK (UnityEngine.Advertisements) and Google's mobile ads SDK
// (GoogleMobileAds.Api): no network and no ads; each call prints what the player would see.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady()
        {
            return true;
        }

        public static void Show()
        {
            System.Console.WriteLine("ad: a full-screen ad was shown");
        }
    }
}

namespace GoogleMobileAds.Api
{
    public enum AdSize { Banner }

    public enum AdPosition { Bottom }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class BannerView
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        public void LoadAd(AdRequest request)
        {
            System.Console.WriteLine("banner: loaded");
        }

        public void Show()
        {
            System.Console.WriteLine("banner: shown");
        }

        public void Hide()
        {
            System.Console.WriteLine("banner: hidden");
        }
    }
}
