// Stands in for the Google Mobile Ads SDK's BannerView, InterstitialAd, AdRequest, AdSize and
// AdFailedToLoadEventArgs. There is no ad network: an ad loads when it has a unit id, fails when it has none,
// and prints what it shows.
using System;

namespace GoogleMobileAds.Api
{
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

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize("banner"), SmartBanner = new AdSize("smart banner");

        readonly string kind;

        AdSize(string kind)
        {
            this.kind = kind;
        }

        public override string ToString()
        {
            return kind;
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>What a banner and an interstitial share: the unit id, the events and loading.</summary>
    public abstract class Ad
    {
        protected readonly string unitId;
        protected bool loaded;

        public event EventHandler<EventArgs> AdLoaded, AdOpened, AdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

        protected Ad(string unitId)
        {
            this.unitId = unitId;
        }

        /// <summary>Raises AdLoaded, or AdFailedToLoad without a unit id, at once to the handlers attached now.</summary>
        public void LoadAd(AdRequest request)
        {
            loaded = !string.IsNullOrEmpty(unitId);
            if (!loaded && AdFailedToLoad != null)
                AdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No ad unit id" });
            if (loaded && AdLoaded != null)
                AdLoaded(this, EventArgs.Empty);
        }

        protected void Opened()
        {
            if (AdOpened != null)
                AdOpened(this, EventArgs.Empty);
        }

        protected void Closed()
        {
            if (AdClosed != null)
                AdClosed(this, EventArgs.Empty);
        }
    }

    public class BannerView : Ad
    {
        readonly AdSize size;
        readonly AdPosition position;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId)
        {
            size = adSize;
            this.position = position;
        }

        public void Show()
        {
            Print("shown");
        }

        public void Hide()
        {
            Print("hidden");
        }

        public void Destroy()
        {
            Print("destroyed");
        }

        void Print(string what)
        {
            Console.WriteLine("[AdMob] " + size + " " + unitId + " at " + position + " " + what);
        }
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base(adUnitId)
        {
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>Shows the ad; the viewer closes it at once.</summary>
        public void Show()
        {
            loaded = false;
            Console.WriteLine("[AdMob] interstitial " + unitId + " shown");
            Opened();
            Closed();
        }

        public void Destroy()
        {
            loaded = false;
        }
    }
}
