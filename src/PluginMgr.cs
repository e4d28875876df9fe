/*
 * Singleton for ads and backend login. Start sets up AdMob and Unity Ads, two AdState fields track
 * AdMob interstitial and rewarded-video progress from SDK callbacks, and two multicast delegates
 * relay close and reward events to subscribers. The usual cycle is request, check readiness, show,
 * then react to callbacks. Rewarded video reloads itself on close, while an interstitial that
 * reaches End is destroyed in Update so the next request builds a fresh one. Rewarded playback
 * falls back to Unity Ads when AdMob has nothing loaded, and PlayFab login runs only when InitPF
 * is called.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.Advertisements;

public class PluginMgr : Singleton<PluginMgr>
{
    public enum AdServiceType
    {
        ADMob,
        UnityAds,
    }
	public enum AdState
	{
		Null,
		RequestLoad,
		Loaded,
		Failed,
		Show,
		Rewarded,
		End
	};
    public enum IDType
    {
        AppID,
        FullScreen,
        Reward
    };
    
    // variables
    private bool _isLoaded = false;

    /// <summary>
    /// Interstitial lifecycle: Null, RequestLoad, then Loaded or Failed, then Show and End, each
    /// step set by an SDK callback below; deletion returns it to Null.
    /// </summary>
    private AdState _interstilialState = AdState.Null;
    /// <summary>
    /// Rewarded-video lifecycle on the same steps, with Rewarded set between Show and End when a
    /// reward is granted.
    /// </summary>
    private AdState _rewardState = AdState.Null;

    private InterstitialAd _adMobInterstitial;
    private RewardBasedVideoAd _adMobRewardBasedVideo;
    public delegate void NoticeAdClose();
    /// <summary>
    /// Invoked whenever an AdMob interstitial, AdMob rewarded video or Unity Ads video closes.
    /// </summary>
    private NoticeAdClose _NoticeAdClose = null;
    public delegate void NoticeAdRewarded();
    /// <summary>
    /// Invoked when AdMob grants a reward or a Unity Ads video finishes.
    /// </summary>
    private NoticeAdRewarded _NoticeAdRewarded = null;

	/// <summary>
	/// Exposes the base class's mInstance; the setter lets any code replace the shared instance.
	/// </summary>
	public static PluginMgr Instance
	{
		get
		{
			return mInstance;
		}
		set
		{
			mInstance = value;
		}
	}

    /// <summary>
    /// Clears all subscribers before setting up AdMob, so Add* calls made before this first run are
    /// lost; later calls do nothing.
    /// </summary>
    public void InitPluginMgr()
    {
        if (!_isLoaded)
        {
            _interstilialState = AdState.Null;
            _rewardState = AdState.Null;

            _NoticeAdClose = null;
            _NoticeAdRewarded = null;

            InitAdmob();

            _isLoaded = true;
        }
    }

    // Use this for initialization
    private void Start()
    {
        // InitPluginMgr does the AdMob setup; Unity Ads is initialised afterward on its own.
        InitFirebase();

        InitPluginMgr();

        InitUnityAds();
    }

    // Update is called once per frame
    private void Update()
    {
        // Destroying the closed interstitial here returns the state to Null, which lets the next
        // AdMobRequestInterstitial build a new ad object.
        if (_interstilialState == AdState.End)
        {
            AdMobDeleteInterstitial();
        }
    }

    // || Firebase
    public void InitFirebase()
    {
    }

    // || PlayFab
    public void InitPF()
    { // PF 준비.
        // The title id is assigned only when none is set yet, so a value already held in
        // PlayFabSettings takes precedence.
        if (string.IsNullOrEmpty(PlayFabSettings.TitleId))
        { // PlayFab 연결(회원 ID)
            PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID"; // <- add your Title ID
        }

        // Uses the device identifier as the custom id with CreateAccount set, so the first login
        // on a device creates the account and later logins reuse it.
        LoginWithCustomIDRequest request = new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier, CreateAccount = true };
        PlayFabClientAPI.LoginWithCustomID(request, this.PFOnLoginSuccess, this.PFOnLoginFailure);

    }

    private void PFOnLoginSuccess(LoginResult result)
    {
        Debug.Log("Congratulations, you made your first successful API call!");
    }

    private void PFOnLoginFailure(PlayFabError error)
    {
        Debug.LogWarning("Something went wrong with your first API call.  :(");
        Debug.LogError("Here's some debug information:");
        Debug.LogError(error.GenerateErrorReport());
    }

    /// <summary>
    /// Maps an ad network and slot kind to its configured id. Unity Ads defines no full-screen id
    /// here, so that case, like any unmatched pair, falls through to the fallback string.
    /// </summary>
    public string GetID(AdServiceType serviceType, IDType idType)
    {
        if (serviceType == AdServiceType.ADMob)
        {
            switch (idType)
            {
                case IDType.AppID:
                    return "YOUR_ADMOB_APP_ID";
                case IDType.FullScreen:
                    return "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
                case IDType.Reward:
                    return "YOUR_ADMOB_REWARDED_UNIT_ID";
            }
        }
        else if (serviceType == AdServiceType.UnityAds)
        {
            switch (idType)
            {
                case IDType.AppID:
                    return "YOUR_UNITY_ADS_GAME_ID";
                case IDType.FullScreen:
                    break;
                case IDType.Reward:
                    return "rewardedVideo";
            }
        }

        return "unexpected_platform";
    }

    /// <summary>
    /// Handlers join with +=, so adding the same one twice makes it run twice per event; Delete
    /// removes one occurrence.
    /// </summary>
    public void AddNoticeAdClose(NoticeAdClose func)
    {
        _NoticeAdClose += func;
    }
    public void DeleteNoticeAdClose(NoticeAdClose func)
    {
        _NoticeAdClose -= func;
    }

    public void AddNoticeAdRewarded(NoticeAdRewarded func)
    {
        _NoticeAdRewarded += func;
    }
    public void DeleteNoticeAdRewarded(NoticeAdRewarded func)
    {
        _NoticeAdRewarded -= func;
    }

    public void InitAdmob()
    {
        // The rewarded-video object is a shared SDK instance, so its handlers are attached once
        // here rather than on each request.
        MobileAds.Initialize(GetID(AdServiceType.ADMob, IDType.AppID));

        AdMobRewardBasedVideoInit();
    }

    /// <summary>
    /// Interstitials report not ready while DataMgr says no ads; otherwise readiness comes from the
    /// ad object, which only AdMobRequestInterstitial assigns.
    /// </summary>
    public bool InterstiltialReady()
    {
		if (DataMgr.Instance.NoAds ()) {
			return false;
		}
		
		if (_adMobInterstitial.IsLoaded ()){
			return true;
		}
        return false;

    }

    /// <summary>
    /// Either network counts as ready, matching the fallback order in AdMobShowRewardBasedVideo;
    /// the no-ads flag is not consulted here.
    /// </summary>
    public bool RewardAdsReady()
    {
        if (_adMobRewardBasedVideo.IsLoaded() || UnityReawrdAdsReady())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A finished or failed interstitial is destroyed first. A new one is then built only from Null
    /// or Failed, so requests made while an ad is loading, loaded or showing do nothing.
    /// </summary>
    public void AdMobRequestInterstitial()
    {
		if (DataMgr.Instance.NoAds())
		{
			return;
		}

        if (_interstilialState == AdState.End || _interstilialState == AdState.Failed)
        {
            AdMobDeleteInterstitial();
        }

        if (_interstilialState == AdState.Null || _interstilialState == AdState.Failed)
        {
            // Each request creates a separate InterstitialAd, so its handlers are wired here every
            // time.
            _adMobInterstitial = new InterstitialAd(GetID(AdServiceType.ADMob, IDType.FullScreen));

            // Called when an ad request has successfully loaded.
            _adMobInterstitial.OnAdLoaded += HandleOnAdLoaded;
            // Called when an ad request failed to load.
            _adMobInterstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            // Called when an ad is shown.
            _adMobInterstitial.OnAdOpening += HandleOnAdOpened;
            // Called when the ad is closed.
            _adMobInterstitial.OnAdClosed += HandleOnAdClosed;
            // Called when the ad click caused the user to leave the application.
            _adMobInterstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

            AdRequest request = new AdRequest.Builder().Build();

            _adMobInterstitial.LoadAd(request);


            _interstilialState = AdState.RequestLoad;
        }
    }

    /// <summary>
    /// The state advances later through HandleOnAdOpened and HandleOnAdClosed, not here.
    /// </summary>
    public bool AdMobShowInterstitial()
    {
        if (_adMobInterstitial.IsLoaded())
        {
            _adMobInterstitial.Show();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Releases the native ad and resets the state to Null so the next request creates a new one.
    /// </summary>
    public void AdMobDeleteInterstitial()
    {

        _adMobInterstitial.Destroy();
        _interstilialState = AdState.Null;
    }

    public void HandleOnAdLoaded(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleAdLoaded event received");
        _interstilialState = AdState.Loaded;
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log(
            "[LA] HandleFailedToReceiveAd event received with message: "
                            + args.Message);
        _interstilialState = AdState.Failed;
    }

    public void HandleOnAdOpened(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleAdOpened event received");
        _interstilialState = AdState.Show;
    }
    public void HandleOnAdClosed(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleAdClosed event received");
        _interstilialState = AdState.End;

        // Subscribers run after the state is already End, so a subscriber calling
        // AdMobRequestInterstitial destroys the old ad and rebuilds at once.
        _NoticeAdClose();
    }

    public void HandleOnAdLeavingApplication(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleAdLeavingApplication event received");
    }

    /// <summary>
    /// Wires every rewarded-video callback on the shared instance; the _isLoaded guard keeps this
    /// from running twice and doubling the handlers.
    /// </summary>
    private void AdMobRewardBasedVideoInit()
    {
        _adMobRewardBasedVideo = RewardBasedVideoAd.Instance;

        _adMobRewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
        _adMobRewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        _adMobRewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
        _adMobRewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
        _adMobRewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        _adMobRewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        _adMobRewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
    }

    /// <summary>
    /// Loads only from Null, Failed or End; requests during RequestLoad, Loaded, Show or Rewarded
    /// are ignored.
    /// </summary>
    public void AdMobRequestRewardBasedVideo()
    {
        if (_rewardState == AdState.End || _rewardState == AdState.Failed || _rewardState == AdState.Null)
        {
            AdRequest request = new AdRequest.Builder().Build();
            _adMobRewardBasedVideo.LoadAd(request, GetID(AdServiceType.ADMob, IDType.Reward));

            _rewardState = AdState.RequestLoad;
        }
    }

    /// <summary>
    /// Tries AdMob first and Unity Ads only when AdMob has nothing loaded. True means a show
    /// started, not that a reward will follow.
    /// </summary>
    public bool AdMobShowRewardBasedVideo()
    {
        if (_adMobRewardBasedVideo.IsLoaded())
        {
            _adMobRewardBasedVideo.Show();
            return true;
        }
        else if (ShowUNITYRewardedAd())
        {
            return true;
        }

        return false;
    }

    public void HandleRewardBasedVideoLoaded(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleRewardBasedVideoLoaded event received");

        _rewardState = AdState.Loaded;
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("[LA] HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
        _rewardState = AdState.Failed;
    }

    public void HandleRewardBasedVideoOpened(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleRewardBasedVideoOpened event received");

        _rewardState = AdState.Show;
    }

    public void HandleRewardBasedVideoStarted(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleRewardBasedVideoClosed event received");
        _rewardState = AdState.End;

        _NoticeAdClose();

        // The End state set above lets this reload go ahead immediately, so a new video is fetched
        // after every close.
        AdMobRequestRewardBasedVideo();
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        Debug.Log(
            "[LA] HandleRewardBasedVideoRewarded event received for "
                        + amount.ToString() + " " + type);

        // AdMobRequestRewardBasedVideo ignores the Rewarded state; the later close callback moves
        // it to End.
        _rewardState = AdState.Rewarded;
        _NoticeAdRewarded();
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, System.EventArgs args)
    {
        Debug.Log("[LA] HandleRewardBasedVideoLeftApplication event received");
    }

    public void InitUnityAds()
    {
        Advertisement.Initialize(GetID(AdServiceType.UnityAds, IDType.AppID));
    }

    public bool UnityReawrdAdsReady()
    {
        // Readiness of the rewarded placement id from GetID.
        if (Advertisement.IsReady(GetID(AdServiceType.UnityAds, IDType.Reward)))
        {
            return true;
        }
        return false;
    }

    public bool ShowUNITYRewardedAd()
    {
        if (Advertisement.IsReady(GetID(AdServiceType.UnityAds, IDType.Reward)))
        {
            // HandleShowResult receives the outcome and passes it on to the subscribers.
            ShowOptions options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show(GetID(AdServiceType.UnityAds, IDType.Reward), options);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finished grants the reward and then reports the close; Skipped and Failed only report the
    /// close. _rewardState is left unchanged, so AdMob reward tracking does not see Unity Ads
    /// playback.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                _NoticeAdRewarded();
                _NoticeAdClose();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                _NoticeAdClose();
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                _NoticeAdClose();
                break;
        }
    }
}
