/*
 * Drives the in-game HUD and its popups for the Story, Defence and TargetRange modes. It hooks
 * InGameMgr's game-complete, game-over, refresh-number and skill notices on the first Update, then
 * refreshes gauges and the play clock each frame and steps every hand-rolled tween. Popups open
 * and close through SetActivePopup, which seeds MyUtil time-ratio tweens; the Update* methods
 * advance them and, when a tween stops, compare its target with the off-screen start value to tell
 * a close from an open. _popupType holds the one open popup and _waitButtonAnimation blocks button
 * handlers during transitions. Ads pause play, store the pending outcome or button, and replay it
 * from their close callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class InGameUIMgr : MonoBehaviour
{
    /// <summary>
    /// Reused by GetDefenceNextGradeString, which empties it before each format, so every call
    /// returns text for its own score only.
    /// </summary>
    StringBuilder _uiTextBuilder = new StringBuilder();

    /// <summary>
    /// False until InitInfoText runs on the first Update; while false, Update registers the
    /// InGameMgr callbacks, so they are added once.
    /// </summary>
    private bool _isInit;
    /// <summary>
    /// Set while a menu, popup or continue transition is in progress; most OnClick handlers and the
    /// back key do nothing while it is true. Each Update*Animation method clears it when its tween
    /// stops.
    /// </summary>
    private bool _waitButtonAnimation;

    /// <summary>
    /// Identifies which popup SetActivePopup opens or closes and which branch the back key and
    /// button handlers take.
    /// </summary>
    public enum InGamePopupType
    {
        None,
        Menu,
        Fail_Dead,
        Fail_Arrow,
        Continue,
        ModeEnd,
        Success,
        Review
    }

    /// <summary>
    /// Records which button was pressed when an interstitial ad was shown, so
    /// NoticeInterstitialClose can replay that button after the ad closes.
    /// </summary>
    public enum ExitInGameType
    {
        None,
        ExitMenu,
        Restart,
        Next
    }

    /// <summary>
    /// The popup that is open now, or None. The close branch of SetActivePopup resets it to None,
    /// and WaitOffCurrentPopup reads it when its delay expires, not when it starts.
    /// </summary>
    private InGamePopupType _popupType;

    private bool _appPause;

    public GameObject _uiPanel;
    public GameObject _joystick;
    public GameObject _arrowJoystick;
    private ArrowJoystickCtrl _arrowJoystickCtrl;
    public GameObject _arrowNumberBG;
    private Image _arrowNumberBGImg;
    public GameObject _arrowNumberProgressBG;
    public GameObject _arrowNumberProgress;
    private Image _arrowNumberProgressImg;
    public GameObject _arrowAddEffect;
    private ParticleSystem _arrowAddParticle;
    public GameObject _haveArrowNumber;
    private MyNumber _haveArrowNumberMgr;
    public GameObject _haveArrowNumberSlash;
    public GameObject _maxArrowNumber;
    private MyNumber _maxArrowNumberMgr;

    /// <summary>
    /// Last arrow count shown on the HUD; RefreshUINumber compares against it so the number is
    /// rewritten only when the count actually changes.
    /// </summary>
    private int _currentCount;

    public GameObject _playTimeObject;
    public GameObject _playTimeMinNumber;
    private MyNumber _playTimeMinNumberMgr;
    public GameObject _playTimeSecNumber;
    private MyNumber _playTimeSecNumberMgr;
    public GameObject _playTimeModeSlash;
    public GameObject _playTimeModeTimeLimitNumber;
    private MyNumber _playTimeModeTimeLimitNumberMgr;

    public GameObject _levelNumberBG;
    public GameObject _levelNumber;
    private MyNumber _levelNumberMgr;

    public GameObject _inGameModeScoreBG;
    public GameObject _inGameModeScoreNumber;
    private MyNumber _inGameModeScoreNumberMgr;

    public GameObject _restartQuickButton;
    public GameObject _rePlayIconBG;
    public GameObject _skillDetailedAngleButton;
    public GameObject _skillDetailedAngleGauge;
    public GameObject _skillDetailedAngleIcon;
    private Image _skillDetailedAngleIconImg;
    public GameObject _skillPenetrateButton;
    public GameObject _skillPenetrateGauge;

    public GameObject _skillPenetrateLevelNumber;

    public GameObject _skillPenetrateIcon;
    private Image _skillPenetrateIconImg;
    public GameObject _skillConcentrateButton;
    public GameObject _skillConcentrateGauge;

    public GameObject _skillConcentrateLevelNumber;
    private Image _skillConcentrateGaugeImage;

    public GameObject _skillConcentrateIcon;
    private Image _skillConcentrateIconImg;
    public GameObject _skillMultiShotButton;
    public GameObject _skillMultiShotGauge;

    public GameObject _skillMultiShotLevelNumber;

    public GameObject _skillMultiShotIcon;
    private Image _skillMultiShotIconImg;
    public GameObject _skillBentShotButton;
    public GameObject _skillBentShotShadow;
    public GameObject _skillBentShotLeft;
    public GameObject _skillBentShotRight;
    public GameObject _popupPanel;
    /// <summary>
    /// The panel image's alpha as laid out in the scene, read in Start; popup opens fade from 0 up
    /// to this value and closes fade back to 0.
    /// </summary>
    private float _popupPanelAlpha;
    /// <summary>
    /// Drives the backdrop fade; UpdatePopupAni copies its current value into the panel image's
    /// alpha each frame while it is changing.
    /// </summary>
    private MyUtil.ChangeValueWithTimeRatioInfo _popupPanelAniInfo;
    private Image _popupPanelImg;


    public GameObject _menuPopup;

    public GameObject _starArrowObject;
    public GameObject _starTimeObject;

    public GameObject _menuHaveArrowCount;
    private MyNumber _menuHaveArrowCountCtrl;
    public GameObject _menuMaxArrowCount;
    private MyNumber _menuMaxArrowCountCtrl;

    public GameObject _menuTimeLimitMin;
    private MyNumber _menuTimeLimitMinCtrl;
    public GameObject _menuTimeLimitSec;
    private MyNumber _menuTimeLimitSecCtrl;

    public GameObject _exitButton;

    /// <summary>
    /// Shared off-screen start point for the four menu buttons. They fly in from here to their
    /// laid-out positions and back out to it, and reaching this X again is how
    /// UpdateMenuPopupButtonsAnimation recognises that the menu has closed.
    /// </summary>
    private float _menuPopupButtonStartX = 350f;
    private float _menuPopupButtonStartY = 650f;

    private MyUtil.ChangeValueWithTimeRatioInfo _exitButtonMoveInfo;
    private MyUtil.ChangeValueWithTimeRatioInfo _exitButtonMoveYInfo;

    /// <summary>
    /// Duration in seconds used by every popup slide, scale and fade tween in this class, so
    /// backdrop and popup transitions finish together.
    /// </summary>
    private float _menuPopupButtonAniTime = 0.4f;
    /// <summary>
    /// Opening tweens pass these two values as the last two arguments to
    /// MyUtil.InitValueWithTimeRatio or UIMovingCtrl.StartScale; closing tweens use the pair below.
    /// </summary>
    private float _menuPopupOpenElaR = 0.05f;
    private float _menuPopupOpenElaTiming = 0.7f;

    private float _menuPopupCloseElaR = -0.1f;
    private float _menuPopupCloseElaTiming = 0.3f;

    /// <summary>
    /// These cache each menu button's RectTransform and its laid-out anchored X and Y, read once in
    /// InitMenuPopup, as the open target and close start of its tween.
    /// </summary>
    private RectTransform _exitRectTranform;
    private float _exitButtonXpos;
    private float _exitButtonYpos;
    public GameObject _resumeButton;

    private MyUtil.ChangeValueWithTimeRatioInfo _resumeButtonMoveInfo;
    private MyUtil.ChangeValueWithTimeRatioInfo _resumeButtonMoveYInfo;
    private RectTransform _resumeRectTranform;
    private float _resumeButtonXpos;
    private float _resumeButtonYpos;
    public GameObject _restartButton;

    private MyUtil.ChangeValueWithTimeRatioInfo _restartButtonMoveInfo;
    private MyUtil.ChangeValueWithTimeRatioInfo _restartButtonMoveYInfo;
    private RectTransform _restartRectTranform;
    private float _restartButtonXpos;
    private float _restartButtonYpos;
    public GameObject _optionButton;

    private MyUtil.ChangeValueWithTimeRatioInfo _optionButtonMoveInfo;
    private MyUtil.ChangeValueWithTimeRatioInfo _optionButtonMoveYInfo;
    private RectTransform _optionRectTranform;
    private float _optionButtonXpos;
    private float _optionButtonYpos;
    public GameObject _optionSubPopup;

    private UIMovingCtrl _optionSubPopupMovingCtrl;

    public GameObject _bgmOnImg;
    public GameObject _bgmOffImg;
    public GameObject _fxOnImg;
    public GameObject _fxOffImg;
    public GameObject _shadowOnImg;
    public GameObject _shadowOffImg;
    public GameObject _bloodRed;
    public GameObject _bloodBlack;

    public GameObject _joystickImage;
    public GameObject _joystickSensitivityObject;
    private Slider _joystickSensitivitySlider;

    public GameObject _joystickSensitivityNumber;
    private MyNumber _joystickSensitivityNumberCtrl;
    public GameObject _joystickSizeSliderObjet;
    private Slider _joystickSizeSlider;

    private MyUtil.ChangeValueWithTimeRatioInfo _failPopupMoveInfo;
    public GameObject _failPopup;
    private RectTransform _failPopupRectTranform;
    private float _failPopupYPos;

    /// <summary>
    /// The fail popup's Y at the start of its open tween and the end of its close tween;
    /// UpdateFailPopupAnimation treats a finished tween whose target equals this value as a close.
    /// </summary>
    private float _failPopupStartYPos = -1200f;

    public GameObject _failPopupDeadImg;
    public GameObject _failPopupZero;
    public GameObject _modeScore;
    public GameObject _modeCurrentScoreNumber;
    private MyNumber _modeCurrentScoreNumberMgr;
    public GameObject _modeBestScoreNumber;
    private MyNumber _modeBestScoreNumberMgr;

    private Animator _modeBestScoreAnimator;
    public GameObject _modeNewBestEffect;
    private ParticleSystem _modeNewBesetEffectParticle;

    public GameObject _defenceMedalObject;
    private ModeMedalCtrl _defenceMedalCtrl;

    public GameObject _rewardAdsButton;

    public GameObject _arrowFailContinueAddNumber;
    private MyNumber _arrowFailaddArrowNumberCtrl;

    public GameObject _defenceNextGrade;
    public GameObject _defenceNextGradeText;
    private Text _defenceNextGradeTextCtrl;
    public GameObject _defenceTipText;

    /// <summary>
    /// Holds the step-by-step mode-end score reveal that UpdateNewRecordEffect advances each frame,
    /// together with the medal and best-score facts gathered when the ModeEnd popup opens.
    /// </summary>
    private struct ModeRecordChangeInfo
    {
        public enum ModeRecordChangeState
        {
            /// <summary>
            /// Reday is set when the ModeEnd popup opens with a new record and waits for the
            /// slide-in to finish; NoRecord and End do nothing per frame.
            /// </summary>
            NoRecord,
            Reday,
            CurrentNumberUp,
            NewBestEffect,
            MedalEffect,
            End,
        }

        public bool newRecord;
        public ModeRecordChangeState state;
        /// <summary>
        /// Best score captured when the Continue popup opens; -1, set in InitFailPopup, means no
        /// capture and skips the hand-back in the ModeEnd branch.
        /// </summary>
        public int beforeContinueBestScore;

        public bool changeMedal;
        public int newRankIdx;

        /// <summary>
        /// Countdown in seconds before the new-best effect plays, reduced by InGameMgr's in-game
        /// delta time rather than Time.deltaTime.
        /// </summary>
        public float delayTime;
        /// <summary>
        /// True when the larger of the old and new rank is already the last rank, in which case the
        /// next-grade hint is never shown.
        /// </summary>
        public bool highestRank;
    }

    private ModeRecordChangeInfo _modeRecordChangeInfo;

    private MyUtil.ChangeValueWithTimeRatioInfo _successPopupMoveInfo;
    public GameObject _successPopup;
    private RectTransform _successPopupRectTranform;
    private float _successPopupYPos;

    /// <summary>
    /// Mirror of the fail popup's start Y: the success popup slides in toward its laid-out Y from
    /// this value and back out to it on close.
    /// </summary>
    private float _successPopupStartYPos = 1200f;

    public GameObject _successPopupNewArrowCountImg;
    public GameObject _successPopupNewTimeCountImg;

    public GameObject _successPopupHaveArrowNumber;
    public GameObject _successPopupMaxArrowNumber;
    private MyNumber _successPopupHaveArrowNumberMgr;
    private MyNumber _successPopupMaxArrowNumberMgr;

    public GameObject _successPopupTimeMinNumber;
    public GameObject _successPopupTimeSecNumber;
    private MyNumber _successPopupTimeMinNumberMgr;
    private MyNumber _successPopupTimeSecNumberMgr;

    /// <summary>
    /// Stored by GameComplete before opening the Success popup; chooses which of the new
    /// arrow-count and new time badges are shown.
    /// </summary>
    private DataMgr.ClearLevelNewRecordType _successPopupNewRecordType;
    public GameObject _successPopupSunshine;

    public GameObject _successPopupStar_1;
    public GameObject _successPopupStar_2;
    public GameObject _successPopupStar_3;
    /// <summary>
    /// Number of stars earned, 1 to 3, set when the Success popup opens; WaitSuccessPopupStarActive
    /// lights stars 2 and 3 from it.
    /// </summary>
    private int _successStarCount = 1;

    public GameObject _arrowCountStar_haveArrowNumber;
    public GameObject _arrowCountStar_maxArrowNumber;
    public GameObject _arrowCountStarCheck;

    public GameObject _timeLimitStarCheck;
    public GameObject _timeLimitStar_MinNumber;
    public GameObject _timeLimitStar_SecNumber;

    public GameObject _bestArrowHave;
    public GameObject _bestArrowMax;

    public GameObject _bestTimeMin;
    public GameObject _bestTimeSec;



    public GameObject _timeScoreNumber;
    public GameObject _arrowScoreNumber;
    public GameObject _bestTimeScoreNumber;
    public GameObject _bestArrowScoreNumber;

    private MyNumber _timeScoreNumberMgr;
    private MyNumber _arrowScoreNumberMgr;
    private MyNumber _bestTimeScoreNumberMgr;
    private MyNumber _bestArrowScoreNumberMgr;

    public GameObject _addArrowPlus;
    public GameObject _addArrowNumber;
    private MyNumber _addArrowNumberCtrl;

    public GameObject _nextButton;

    private MyUtil.ChangeValueWithTimeRatioInfo _playerLevelEffectInfo;
    /// <summary>
    /// False while the success or mode-end level-progress effect is still running;
    /// OnClickNextButton, OnClickRewardAdsbutton and OnClickContinueCancel refuse to act on the
    /// Success popup until it turns true.
    /// </summary>
    private bool _clearEffectDone;

    public GameObject _playerLevelInfo;
    private RectTransform _playerLevelInfoTransform;
    private float _playerLevelInfoYPos;

    public GameObject _playerExpBar;
    private Image _playerExpBarImage;

    public GameObject _playerIconCursir;
    private RectTransform _playerIconCursirRT;
    /// <summary>
    /// Cursor X at the start of the progress track; level marker positions and cursor moves are
    /// offsets from it.
    /// </summary>
    private float _playerIconCursirFirstX;

    /// <summary>
    /// Length of the progress track, end point X minus cursor start X, computed in
    /// InitLevelUpInfoUI and split evenly among the levels of the current unlock segment.
    /// </summary>
    private float _playerIconRunLength;
    public GameObject _playerIconEndPoint;
    private RectTransform _playerIconEndPosintRT;

    public GameObject _skillOpenIconBG;
    private Image _skillOpenIconBGImage;
    public GameObject _skillOpenIcon;
    private Image _skillOpenIconImage;
    public GameObject _skillLevelUpIcon;

    public GameObject _skillOpenLevelPoint;
    private RectTransform _skillOpenLevelPointRT;

    public GameObject _playerLevelUpEffect;

    public GameObject _skillNewSelectSkillNoti;

    public GameObject _skillOpenCanvas;
    public GameObject _skillOpenEffect;

    public GameObject _skillIconBG;
    private Image _skillIconBGImg;
    public GameObject _skillIconObject;
    private Image _skillIconImg;
    public GameObject _skillIconArrPrefab;
    private SkillIconSpriteList _skillIconSpriteListCtrl;    
    private MyUtil.ChangeValueWithTimeRatioInfo _reviewPopupMoveInfo;

    public GameObject _reviewPopup;
    private ReviewPopupCtrl _reviewPopupCtrl;
    private RectTransform _reviewPopupRT;
    public GameObject _continuePopup;
    private UIMovingCtrl _continuePopupMovingCtrl;

    public GameObject _continuePopupCountObject;
    private MyNumber _continuePopupCountNumber;

    /// <summary>
    /// True when the player picked continue, false after cancel or timeout; the close handlers use
    /// it to choose between the ads-info text animation and the ModeEnd popup.
    /// </summary>
    private bool _selectContinue;

    public GameObject _continuePopupAdsInfoText;
    private UIMovingCtrl _continuePopupAdsInfoTextCtrl;

    /// <summary>
    /// The game outcome held back while a rewarded ad plays, replayed by NoticeRewardAdClose.
    /// showAd stays true once an ad has been shown, so RunRewardAd shows at most one per scene
    /// load.
    /// </summary>
    private struct AfterRewardAdPopupInfo
    {
        public bool showAd;
        public bool isGameComplete;
        public DataMgr.ClearLevelNewRecordType newRecordType;
        public InGameMgr.GameOverType gameOverType;
        public bool rewarded;
    }

    private AfterRewardAdPopupInfo _afterRewardAdPopupInfo;
    /// <summary>
    /// Reset to None in InitContinuePopup and written only just before a handler returns to wait
    /// for an interstitial.
    /// </summary>
    private ExitInGameType _afterInterstitialPopupButtonType;

    public GameObject _fpsObject;

    /// <summary>
    /// Adjusts the CanvasScaler match for the device aspect ratio, makes room for the iPhone X
    /// offset, and caches the arrow-add particle system.
    /// </summary>
    private void Awake()
    {
        CanvasScaler canvasScaler = GetComponent<CanvasScaler>();

        // Ratios are height over width. For a 1080x2400 screen against a 1080x1920 reference,
        // 2400/1080 ≈ 2.22 exceeds 1920/1080 ≈ 1.78, so the match goes to 0.25 and leans on width;
        // a wider screen gets 1.0 and matches height. An equal ratio keeps the value set in the
        // inspector.
        float referenceRatio = canvasScaler.referenceResolution.y / canvasScaler.referenceResolution.x;

        float cur_width = Screen.width;
        float cur_height = Screen.height;

        float screenRatio = cur_height / cur_width;

        if (screenRatio > referenceRatio)
        {
            canvasScaler.matchWidthOrHeight = 0.25f;
        }
        else if (screenRatio < referenceRatio)
        {
            canvasScaler.matchWidthOrHeight = 1.0f;
        }

        // The UI panel gets a height delta equal to the offset and moves up by half of it, while
        // the play-time block moves down by the full offset.
        if (MyUtil.IsIphoneX())
        {
            RectTransform uiPanelRT = _uiPanel.GetComponent<RectTransform>();
                
            uiPanelRT.sizeDelta = new Vector2(0, MyUtil._iPhoneXOffsetY);
            uiPanelRT.anchoredPosition3D = new Vector3(uiPanelRT.anchoredPosition3D.x, uiPanelRT.anchoredPosition3D.y + MyUtil._iPhoneXOffsetY * 0.5f, uiPanelRT.anchoredPosition3D.z);

            RectTransform playTimeRT = _playTimeObject.GetComponent<RectTransform>();

            playTimeRT.anchoredPosition3D = new Vector3(playTimeRT.anchoredPosition3D.x, playTimeRT.anchoredPosition3D.y - MyUtil._iPhoneXOffsetY, playTimeRT.anchoredPosition3D.z);
        }

        _arrowAddParticle = _arrowAddEffect.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Runs once after Awake. InitUI runs first because it caches the number components and skill
    /// sprites the later init steps and InitInfoText depend on; the ad requests run last.
    /// </summary>
    void Start()
    {
        _isInit = false;
        _waitButtonAnimation = false;

        _skillIconSpriteListCtrl = _skillIconArrPrefab.GetComponent<SkillIconSpriteList>();

        InitUI();

        _popupPanelImg = _popupPanel.GetComponent<Image>();
        _popupPanelAlpha = _popupPanelImg.color.a;

        // Only Story mode keeps the quick-restart button; InitUI may already have hidden it during
        // replay.
        if (InGameMgr.instance._eInGameMode != InGameMgr.InGameMode.Story)
        {
            _restartQuickButton.SetActive(false);
        }

        _popupPanel.SetActive(false);

        InitMenuPopup();

        InitContinuePopup();
        InitFailPopup();
        InitSuccessPopup();
        InitReviewPopup();

        InitLevelUpInfoUI();

        _fpsObject.SetActive(false);

        PluginMgr.Instance.AdMobRequestInterstitial();
        PluginMgr.Instance.AdMobRequestRewardBasedVideo();
    }

    /// <summary>
    /// Callback for the rewarded ad closing. It removes both ad callbacks, resumes play and music,
    /// then replays the stored outcome; because showAd is now true, RunRewardAd declines and the
    /// matching popup opens.
    /// </summary>
    public void NoticeRewardAdClose()
    {
        PluginMgr.Instance.DeleteNoticeAdClose(NoticeRewardAdClose);
        PluginMgr.Instance.DeleteNoticeAdRewarded(NoticeAdRewarded);

        InGameMgr.instance.SetPause(false);

        InGameMgr.instance.PlayBGM();

        if (_afterRewardAdPopupInfo.isGameComplete)
        {
            // A completed level whose ad was closed without a reward is shown as an EmptyArrow
            // failure instead of the Success popup; rewarded only turns true in NoticeAdRewarded.
            if (_afterRewardAdPopupInfo.rewarded == false)
            {
                GameOver(InGameMgr.GameOverType.EmptyArrow);
            }
            else
            {
                GameComplete(_afterRewardAdPopupInfo.newRecordType);
            }
        }
        else
        {
            GameOver(_afterRewardAdPopupInfo.gameOverType);
        }
    }

    /// <summary>
    /// Marks the reward as earned and removes itself; it has to fire before NoticeRewardAdClose for
    /// a completed level to keep its success.
    /// </summary>
    public void NoticeAdRewarded()
    {
        _afterRewardAdPopupInfo.rewarded = true;
        PluginMgr.Instance.DeleteNoticeAdRewarded(NoticeAdRewarded);
    }

    /// <summary>
    /// Shows the rewarded video only when a continue has been used and no ad has been shown yet.
    /// Returns true when the ad is on screen, in which case the caller must store the outcome for
    /// NoticeRewardAdClose; false means show the popup now.
    /// </summary>
    public bool RunRewardAd()
    {
        if (InGameMgr.instance.IsUsedContinue() && _afterRewardAdPopupInfo.showAd == false)
        {
            // The close callback is added before showing the ad and removed again if the show call
            // fails, so a failed show leaves no stale handler.
            PluginMgr.Instance.AddNoticeAdClose(NoticeRewardAdClose);
            bool isShow = PluginMgr.Instance.AdMobShowRewardBasedVideo();

            if (isShow)
            {
                InGameMgr.instance.SetPause(true);
                SoundMgr.Instance.StopFX();
                SoundMgr.Instance.StopBGM();

                // On a successful show the game is paused, all sound stops, and the reward flag
                // starts false until NoticeAdRewarded sets it.
                DataMgr.Instance.InitInGamePlayCount();

                _afterRewardAdPopupInfo.showAd = true;
                PluginMgr.Instance.AddNoticeAdRewarded(NoticeAdRewarded);
                _afterRewardAdPopupInfo.rewarded = false;
            }
            else
            {
                PluginMgr.Instance.DeleteNoticeAdClose(NoticeRewardAdClose);
            }
            return isShow;
        }
        return false;
    }

    /// <summary>
    /// Entry point for a cleared level. It either defers to the rewarded ad, storing the record
    /// type for replay, or opens the Success popup straight away.
    /// </summary>
    public void GameComplete(DataMgr.ClearLevelNewRecordType newRecordType)
    {
        if (RunRewardAd())
        {
            _afterRewardAdPopupInfo.isGameComplete = true;
            _afterRewardAdPopupInfo.newRecordType = newRecordType;
        }
        else
        {
            _successPopupNewRecordType = newRecordType;
            SetActivePopup(InGamePopupType.Success, true);
        }
    }

    /// <summary>
    /// Entry point for a lost or finished round; like GameComplete it may defer to the rewarded ad
    /// first. None opens nothing.
    /// </summary>
    public void GameOver(InGameMgr.GameOverType gameOverType)
    {

        if (RunRewardAd())
        {
            _afterRewardAdPopupInfo.isGameComplete = false;
            _afterRewardAdPopupInfo.gameOverType = gameOverType;
            
        }
        else
        {
            switch (gameOverType)
            {
                case InGameMgr.GameOverType.None:
                    break;
                case InGameMgr.GameOverType.Dead:
                    SetActivePopup(InGamePopupType.Fail_Dead, true);
                    break;
                case InGameMgr.GameOverType.EmptyArrow:
                    SetActivePopup(InGamePopupType.Fail_Arrow, true);
                    break;
                case InGameMgr.GameOverType.ModeEnd:
                    // An ended mode round offers the Continue popup only when InGameMgr allows a
                    // continue and a rewarded ad is ready; otherwise it goes straight to the
                    // ModeEnd result.
                    if (InGameMgr.instance.PossibleContinue()
                        && PluginMgr.Instance.RewardAdsReady())
                    {
                        SetActivePopup(InGamePopupType.Continue, true);
                    }
                    else
                    {
                        SetActivePopup(InGamePopupType.ModeEnd, true);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Called by InGameMgr when a HUD number changes. The arrow count is set instantly, and only if
    /// it differs from the cached count; the mode score is animated toward the new value with
    /// SetChangeTargetNumber.
    /// </summary>
    public void RefreshUINumber(InGameMgr.InGameRefreshNumberType numberType)
    {
        switch (numberType)
        {
            case InGameMgr.InGameRefreshNumberType.ArrowCount:
                if (_currentCount != InGameMgr.instance.GetHaveArrowCount())
                {
                    _currentCount = InGameMgr.instance.GetHaveArrowCount();
                    _haveArrowNumberMgr.SetNumber(_currentCount, 0);
                }
                break;
            case InGameMgr.InGameRefreshNumberType.ModeScore:
                _inGameModeScoreNumberMgr.SetChangeTargetNumber(InGameMgr.instance.GetModeScore(), 30f);
                break;
        }
    }

    /// <summary>
    /// Per-frame work: one-time callback registration, popup tweens, the Defence arrow-regeneration
    /// bar, the Concentrate gauge, the play clock and the back key.
    /// </summary>
    void Update()
    {
        // Registration is put off to the first Update, and InitInfoText sets _isInit so it happens
        // once.
        if (_isInit == false)
        {
            InGameMgr.instance.AddNoticeGameComplete(GameComplete);
            InGameMgr.instance.AddNoticeGameOver(GameOver);
            InGameMgr.instance.AddNoticeRefreshNumber(RefreshUINumber);
            InGameMgr.instance.AddNoticeSkillActive(NoticeSkillActive);
            
            InitInfoText();
        }

        UpdatePopupAni();

        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
            SetArrowCountProgress(DefenceMgr.instance.GetArrowGenTimeR());
        }

        // The Concentrate gauge is filled from InGameMgr each frame, which is why
        // NoticeSkillActive has nothing to do for that skill.
        if (DataMgr.Instance.GetSkillEnable(InGameMgr.SkillType.Concentrate))
        {
            _skillConcentrateGaugeImage.fillAmount = InGameMgr.instance.GetSkillGaugeRatio(InGameMgr.SkillType.Concentrate);
        }

        // The clock is left frozen while the game is paused.
        if (InGameMgr.instance.GetPause() == false)
        {
            double playTime = InGameMgr.instance.GetPlayTime();
            // In TargetRange the clock stops at the mode's time limit so it never reads past the
            // limit shown next to it.
            if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.TargetRange
                && playTime > InGameMgr.instance.GetModeTimeLimit())
            {
                playTime = InGameMgr.instance.GetModeTimeLimit();
            }

            // The cast binds before the division, so 125.7 seconds becomes 125, giving 2 minutes
            // and 125 % 60 = 5 seconds.
            int min = (int)playTime / 60;

            _playTimeMinNumberMgr.SetNumber(min, 0);

            int sec = (int)playTime % 60;
            _playTimeSecNumberMgr.SetNumber(sec, 0);
        }

        UpdateAndroidBackButton();
    }

    /// <summary>
    /// Sets which HUD parts are visible for replay, for the current mode and for each unlocked
    /// skill, and caches the number and image components used later.
    /// </summary>
    private void InitUI()
    {
        // During a replay the player cannot steer or restart, so the movement joystick and quick
        // restart are hidden and the replay badge is shown.
        if (DataMgr.Instance._replayDataMgr.NowReplaying())
        {
            _joystick.SetActive(false);
            _restartQuickButton.SetActive(false);
            _rePlayIconBG.SetActive(true);
        }
        else
        {
            _rePlayIconBG.SetActive(false);
        }
        
        _arrowJoystickCtrl = _arrowJoystick.GetComponent<ArrowJoystickCtrl>();
        _arrowNumberBGImg = _arrowNumberBG.GetComponent<Image>();
        _arrowNumberProgressImg = _arrowNumberProgress.GetComponent<Image>();
        _levelNumberMgr = _levelNumber.GetComponent<MyNumber>();
        _haveArrowNumberMgr = _haveArrowNumber.GetComponent<MyNumber>();
        _maxArrowNumberMgr = _maxArrowNumber.GetComponent<MyNumber>();
        _playTimeMinNumberMgr = _playTimeMinNumber.GetComponent<MyNumber>();
        _playTimeSecNumberMgr = _playTimeSecNumber.GetComponent<MyNumber>();
        _playTimeModeTimeLimitNumberMgr = _playTimeModeTimeLimitNumber.GetComponent<MyNumber>();
        _inGameModeScoreNumberMgr = _inGameModeScoreNumber.GetComponent<MyNumber>();

        _successPopupStar_1.SetActive(false);
        _successPopupStar_2.SetActive(false);
        _successPopupStar_3.SetActive(false);

        switch (InGameMgr.instance._eInGameMode)
        {
            case InGameMgr.InGameMode.Story:
                _arrowNumberProgressBG.SetActive(false);
                _arrowNumberProgress.SetActive(false);
                _haveArrowNumberSlash.SetActive(true);
                _maxArrowNumber.SetActive(true);
                _inGameModeScoreBG.SetActive(false);
                _levelNumberBG.SetActive(true);
                _levelNumber.SetActive(true);
                _playTimeObject.SetActive(true);
                _playTimeModeSlash.SetActive(false);
                _playTimeModeTimeLimitNumber.SetActive(false);
                break;

            case InGameMgr.InGameMode.Defence:
                _arrowNumberProgressBG.SetActive(true);
                _arrowNumberProgress.SetActive(true);

                // Defence shows a filling progress bar: the background turns white and the fill
                // takes the background's former colour.
                Color dimmedColor = _arrowNumberBGImg.color;
                _arrowNumberBGImg.color = Color.white;
                _arrowNumberProgressImg.color = dimmedColor;


                _haveArrowNumberSlash.SetActive(false);
                _maxArrowNumber.SetActive(false);

                // Defence and TargetRange show a score box that starts at 0; only Story shows the
                // level number.
                _inGameModeScoreNumberMgr.SetNumber(0, 0);

                _levelNumberBG.SetActive(false);
                _levelNumber.SetActive(false);
                _inGameModeScoreBG.SetActive(true);
                _playTimeObject.SetActive(true);
                _playTimeModeSlash.SetActive(false);
                _playTimeModeTimeLimitNumber.SetActive(false);
                break;

            case InGameMgr.InGameMode.TargetRange:
                _haveArrowNumberSlash.SetActive(true);
                _maxArrowNumber.SetActive(true);
                _inGameModeScoreNumberMgr.SetNumber(0, 0);
                _levelNumberBG.SetActive(false);
                _levelNumber.SetActive(false);
                _inGameModeScoreBG.SetActive(true);
                _playTimeObject.SetActive(true);
                _playTimeModeSlash.SetActive(true);
                _playTimeModeTimeLimitNumber.SetActive(true);
                break;
        }

        _skillConcentrateGaugeImage = _skillConcentrateGauge.GetComponent<Image>();

        // Walks every skill index below EndIdx and shows or hides its button according to DataMgr.
        for (int i = 0; i < (int)InGameMgr.SkillType.EndIdx; ++i)
        {
            InGameMgr.SkillType skillType = (InGameMgr.SkillType)i;
            if (DataMgr.Instance.GetSkillEnable(skillType))
            {
                switch (skillType)
                {
                    case InGameMgr.SkillType.DetailedAngle:
                        _skillDetailedAngleButton.SetActive(true);
                        // A gauge is visible while its skill is inactive and hidden while active;
                        // NoticeSkillActive and the click handlers keep to the same rule.
                        _skillDetailedAngleGauge.SetActive(!InGameMgr.instance.GetSkillActive(skillType));
                        _skillDetailedAngleIconImg = _skillDetailedAngleIcon.GetComponent<Image>();
                        _skillDetailedAngleIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite((int)skillType, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.DetailedAngle));
                        break;
                    case InGameMgr.SkillType.Penetrate:
                        _skillPenetrateButton.SetActive(true);
                        _skillPenetrateGauge.SetActive(!InGameMgr.instance.GetSkillActive(skillType));
                        MyNumber levelNumber = _skillPenetrateLevelNumber.GetComponent<MyNumber>();
                        // Skill levels are stored zero-based and shown one-based, so stored level
                        // 2 displays as 3; the icon sprite is picked with the zero-based level.
                        levelNumber.SetNumber(DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Penetrate) + 1, 0);
                        _skillPenetrateIconImg = _skillPenetrateIcon.GetComponent<Image>();
                        _skillPenetrateIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite((int)skillType, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Penetrate));
                        break;
                    case InGameMgr.SkillType.Concentrate:
                        _skillConcentrateButton.SetActive(true);
                        levelNumber = _skillConcentrateLevelNumber.GetComponent<MyNumber>();
                        levelNumber.SetNumber(DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Concentrate) + 1, 0);
                        _skillConcentrateIconImg = _skillConcentrateIcon.GetComponent<Image>();
                        _skillConcentrateIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite((int)skillType, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Concentrate));
                        break;
                    case InGameMgr.SkillType.MultiShot:
                        _skillMultiShotButton.SetActive(true);
                        _skillMultiShotGauge.SetActive(!InGameMgr.instance.GetSkillActive(skillType));
                        levelNumber = _skillMultiShotLevelNumber.GetComponent<MyNumber>();
                        levelNumber.SetNumber(DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.MultiShot) + 1, 0);
                        _skillMultiShotIconImg = _skillMultiShotIcon.GetComponent<Image>();
                        _skillMultiShotIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite((int)skillType, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.MultiShot));
                        break;
                    case InGameMgr.SkillType.BentShot:
                        _skillBentShotButton.SetActive(true);
                        _skillBentShotShadow.SetActive(true);
                        break;
                }
            }
            else
            {
                switch (skillType)
                {
                    case InGameMgr.SkillType.DetailedAngle:
                        _skillDetailedAngleButton.SetActive(false);
                        break;
                    case InGameMgr.SkillType.Penetrate:
                        _skillPenetrateButton.SetActive(false);
                        break;
                    case InGameMgr.SkillType.Concentrate:
                        _skillConcentrateButton.SetActive(false);
                        break;
                    case InGameMgr.SkillType.MultiShot:
                        _skillMultiShotButton.SetActive(false);
                        break;
                    case InGameMgr.SkillType.BentShot:
                        _skillBentShotButton.SetActive(false);
                        _skillBentShotShadow.SetActive(true);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Fills the HUD arrow, level and time-limit numbers from InGameMgr and marks initialisation
    /// done.
    /// </summary>
    private void InitInfoText()
    {
        _currentCount = InGameMgr.instance.GetHaveArrowCount();

        _haveArrowNumberMgr.SetNumber(_currentCount, 0);
        // The maximum shown is the arrow count held at this moment, so a full quiver at start
        // gives "n / n".
        _maxArrowNumberMgr.SetNumber(_currentCount, 0);
        _levelNumberMgr.SetNumber(InGameMgr.instance.GetCurrentLevel() + 1, 0);

        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.TargetRange)
        {
            _playTimeModeTimeLimitNumberMgr.SetNumber((int)InGameMgr.instance.GetModeTimeLimit(), 0);          
        }

        _isInit = true;
    }

    /// <summary>
    /// Hides the menu, writes the star goals into it, records each menu button's laid-out position
    /// as its tween target, and caches the option sub-popup controls.
    /// </summary>
    private void InitMenuPopup()
    {
        _menuPopup.SetActive(false);
        
        _menuHaveArrowCountCtrl = _menuHaveArrowCount.GetComponent<MyNumber>();
        _menuMaxArrowCountCtrl = _menuMaxArrowCount.GetComponent<MyNumber>();

        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
        {
            // The arrow star goal is shown as arrows that may remain: with 15 arrows and an
            // allowed use of 5 it reads 10 / 15. Other modes hide both star goals.
            _menuHaveArrowCountCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount() - DataMgr.Instance.GetStageStarConditionUseArrowCount(InGameMgr.instance.GetCurrentLevel()), 0);
            _menuMaxArrowCountCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount(), 0);
        }
        else
        {
            _starArrowObject.SetActive(false);
            _starTimeObject.SetActive(false);
        }

        // The time goal is split into minutes and seconds, so 95 seconds shows as 1 and 35.
        int limitSeconds = DataMgr.Instance.GetStageStarConditionPlaySecond(InGameMgr.instance.GetCurrentLevel());
        _menuTimeLimitMinCtrl = _menuTimeLimitMin.GetComponent<MyNumber>();
        _menuTimeLimitMinCtrl.SetNumber(limitSeconds / 60, 0);
        _menuTimeLimitSecCtrl = _menuTimeLimitSec.GetComponent<MyNumber>();
        _menuTimeLimitSecCtrl.SetNumber(limitSeconds % 60, 0);

        _exitButtonMoveInfo._isChanging = false;
        _exitButtonMoveYInfo._isChanging = false;

        _exitRectTranform = _exitButton.GetComponent<RectTransform>();
        _exitButtonXpos = _exitRectTranform.anchoredPosition3D.x;
        _exitButtonYpos = _exitRectTranform.anchoredPosition3D.y;

        _resumeButtonMoveInfo._isChanging = false;
        _resumeButtonMoveYInfo._isChanging = false;
        _resumeRectTranform = _resumeButton.GetComponent<RectTransform>();
        _resumeButtonXpos = _resumeRectTranform.anchoredPosition3D.x;
        _resumeButtonYpos = _resumeRectTranform.anchoredPosition3D.y;

        _restartButtonMoveInfo._isChanging = false;
        _restartButtonMoveYInfo._isChanging = false;
        _restartRectTranform = _restartButton.GetComponent<RectTransform>();
        _restartButtonXpos = _restartRectTranform.anchoredPosition3D.x;
        _restartButtonYpos = _restartRectTranform.anchoredPosition3D.y;

        if (DataMgr.Instance._replayDataMgr.NowReplaying())
        {
            _restartButton.SetActive(false);
        }

        _optionButtonMoveInfo._isChanging = false;        
        _optionButtonMoveYInfo._isChanging = false;
        _optionRectTranform = _optionButton.GetComponent<RectTransform>();
        _optionButtonXpos = _optionRectTranform.anchoredPosition3D.x;
        _optionButtonYpos = _optionRectTranform.anchoredPosition3D.y;

        // The scale-end notice lets NoticeOptionSubPopupScale deactivate the sub-popup once its
        // close scale reaches zero.
        _optionSubPopupMovingCtrl = _optionSubPopup.GetComponent<UIMovingCtrl>();
        _optionSubPopupMovingCtrl.AddNoticeScaleEnd(NoticeOptionSubPopupScale);

        _joystickSensitivitySlider = _joystickSensitivityObject.GetComponent<Slider>();        
        _joystickSensitivityNumberCtrl = _joystickSensitivityNumber.GetComponent<MyNumber>();

        _joystickSizeSlider = _joystickSizeSliderObjet.GetComponent<Slider>();
    }

    /// <summary>
    /// Hides the continue popup and hooks its three notices: scale end, countdown end and ads-text
    /// move end. It also clears the continue choice and the ad bookkeeping.
    /// </summary>
    private void InitContinuePopup()
    {
        _continuePopup.SetActive(false);
        _continuePopupMovingCtrl = _continuePopup.GetComponent<UIMovingCtrl>();
        _continuePopupMovingCtrl.AddNoticeScaleEnd(NoticeContinuePopupAniEnd);

        _continuePopupCountNumber = _continuePopupCountObject.GetComponent<MyNumber>();
        // When the countdown reaches its target, NoticeContinueCountEnd treats it as a cancel.
        _continuePopupCountNumber.AddNoticeNumberChangeEnd(NoticeContinueCountEnd);

        _selectContinue = false;

        _continuePopupAdsInfoTextCtrl = _continuePopupAdsInfoText.GetComponent<UIMovingCtrl>();
        _continuePopupAdsInfoTextCtrl.AddNoticeMovingEnd(NoticeAdsInfoTextMovingEnd);

        _afterRewardAdPopupInfo.showAd = false;
        _afterRewardAdPopupInfo.rewarded = false;
        _afterInterstitialPopupButtonType = ExitInGameType.None;
    }

    /// <summary>
    /// Hides the fail popup, records its laid-out Y as the open target, and caches the mode-score,
    /// medal and next-grade parts it shares with the ModeEnd result.
    /// </summary>
    private void InitFailPopup()
    {
        _failPopup.SetActive(false);
        _failPopupMoveInfo._isChanging = false;
        _failPopupRectTranform = _failPopup.GetComponent<RectTransform>();
        _failPopupYPos = _failPopupRectTranform.anchoredPosition3D.y;

        _failPopupDeadImg.SetActive(false);
        _failPopupZero.SetActive(false);

        _modeScore.SetActive(false);
        _modeCurrentScoreNumberMgr = _modeCurrentScoreNumber.GetComponent<MyNumber>();
        _modeBestScoreNumberMgr = _modeBestScoreNumber.GetComponent<MyNumber>();
        _modeBestScoreAnimator = _modeBestScoreNumber.GetComponent<Animator>();
        _modeNewBestEffect.SetActive(false);
        _modeNewBesetEffectParticle = _modeNewBestEffect.GetComponent<ParticleSystem>();

        _defenceMedalCtrl = _defenceMedalObject.GetComponent<ModeMedalCtrl>();

        _modeRecordChangeInfo.beforeContinueBestScore = -1;
        _arrowFailaddArrowNumberCtrl = _arrowFailContinueAddNumber.GetComponent<MyNumber>();

        _defenceNextGrade.SetActive(false);
        _defenceNextGradeTextCtrl = _defenceNextGradeText.GetComponent<Text>();
    }

    /// <summary>
    /// Hides the success popup, records its laid-out Y, and caches the number controls filled when
    /// it opens.
    /// </summary>
    private void InitSuccessPopup()
    {
        _successPopup.SetActive(false);
        _successPopupMoveInfo._isChanging = false;
        _successPopupRectTranform = _successPopup.GetComponent<RectTransform>();
        _successPopupYPos = _successPopupRectTranform.anchoredPosition3D.y;

        _successPopupNewArrowCountImg.SetActive(false);
        _successPopupNewTimeCountImg.SetActive(false);

        _successPopupHaveArrowNumberMgr = _successPopupHaveArrowNumber.GetComponent<MyNumber>();
        _successPopupMaxArrowNumberMgr = _successPopupMaxArrowNumber.GetComponent<MyNumber>();
        _successPopupTimeMinNumberMgr = _successPopupTimeMinNumber.GetComponent<MyNumber>();
        _successPopupTimeSecNumberMgr = _successPopupTimeSecNumber.GetComponent<MyNumber>();

        _timeScoreNumberMgr = _timeScoreNumber.GetComponent<MyNumber>();
        _arrowScoreNumberMgr = _arrowScoreNumber.GetComponent<MyNumber>();
        _bestTimeScoreNumberMgr = _bestTimeScoreNumber.GetComponent<MyNumber>();
        _bestArrowScoreNumberMgr = _bestArrowScoreNumber.GetComponent<MyNumber>();

        _addArrowNumberCtrl = _addArrowNumber.GetComponent<MyNumber>();
        _addArrowPlus.SetActive(false);

        _skillNewSelectSkillNoti.SetActive(false);
    }

    /// <summary>
    /// Hides the review popup and caches its controller and transform; the popup opens by scale,
    /// not by slide.
    /// </summary>
    private void InitReviewPopup()
    {
        _reviewPopup.SetActive(false);
        _reviewPopupCtrl = _reviewPopup.GetComponent<ReviewPopupCtrl>();
        _reviewPopupRT = _reviewPopup.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Hides the level-progress panel and measures the cursor's track; the tween is only armed
    /// later by SetSkillOpenStateInfo and started when a popup finishes opening.
    /// </summary>
    private void InitLevelUpInfoUI()
    {
        _playerLevelEffectInfo._isChanging = false;

        _playerLevelInfo.SetActive(false);
        _playerLevelInfoTransform = _playerLevelInfo.GetComponent<RectTransform>();
        _playerLevelInfoYPos = _playerLevelInfoTransform.anchoredPosition3D.y;        

        _playerExpBarImage = _playerExpBar.GetComponent<Image>();

        _playerIconCursirRT = _playerIconCursir.GetComponent<RectTransform>();
        _playerIconCursirFirstX = _playerIconCursirRT.anchoredPosition3D.x;

        _playerIconEndPosintRT = _playerIconEndPoint.GetComponent<RectTransform>();
        // With the cursor at X 100 and the end point at X 600, the run length is 500 units.
        _playerIconRunLength = _playerIconEndPosintRT.anchoredPosition3D.x - _playerIconCursirFirstX;

        _skillOpenIconBGImage = _skillOpenIconBG.GetComponent<Image>();
        _skillOpenIconImage = _skillOpenIcon.GetComponent<Image>();

        _skillOpenLevelPointRT = _skillOpenLevelPoint.GetComponent<RectTransform>();

        _playerLevelUpEffect.SetActive(false);

        _skillIconBGImg = _skillIconBG.GetComponent<Image>();
        _skillIconImg = _skillIconObject.GetComponent<Image>();
    }

    /// <summary>
    /// Sets the fill of the arrow progress bar; Update passes DefenceMgr's arrow generation ratio
    /// here every frame in Defence.
    /// </summary>
    public void SetArrowCountProgress(float r)
    {
        _arrowNumberProgressImg.fillAmount = r;
    }

    /// <summary>
    /// Waits 0.15 seconds and then closes whatever popup _popupType names at that moment.
    /// </summary>
    IEnumerator WaitOffCurrentPopup()
    {
        yield return new WaitForSeconds(0.15f);
        SetActivePopup(_popupType, false);
    }

    /// <summary>
    /// Formats the localized next-grade text with the points still needed as the only argument.
    /// </summary>
    public string GetDefenceNextGradeString(int score)
    {
        _uiTextBuilder.Remove(0, _uiTextBuilder.Length);

        _uiTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30023), score);

        return _uiTextBuilder.ToString();
    }

    /// <summary>
    /// Opens or closes one popup and its backdrop. Opening stores the type, starts the backdrop
    /// fade from 0 and the popup's own tween, and fills its contents; closing reverses the tweens
    /// and clears _popupType, leaving the final hide to the matching Update*Animation method.
    /// </summary>
    private void SetActivePopup(InGamePopupType popupType, bool active)
    {
        // Passing None clears the current popup type without touching any tween or object.
        if (popupType == InGamePopupType.None)
        {
            _popupType = InGamePopupType.None;
        }
        else if (active)
        {
            _popupType = popupType;

            // The backdrop is set to alpha 0 right away, so it does not flash at full alpha for
            // the first frame before UpdatePopupAni starts the fade.
            MyUtil.InitValueWithTimeRatio(ref _popupPanelAniInfo, 0, _popupPanelAlpha, _menuPopupButtonAniTime);
            _popupPanelImg.color = new Color(_popupPanelImg.color.r, _popupPanelImg.color.g, _popupPanelImg.color.b, _popupPanelAniInfo._currentV);

            _popupPanel.SetActive(true);
           
            switch (popupType)
            {
                case InGamePopupType.None:
                    break;
                // The menu pauses the game here; UpdateMenuPopupButtonsAnimation unpauses it when
                // the buttons have slid back out.
                case InGamePopupType.Menu:
                    InGameMgr.instance.SetPause(true);
                    SetMenuPopupButtonsAnimation(true);
                    break;
                case InGamePopupType.Fail_Dead:
                    // Each sliding popup is placed at its start Y before activation, so it comes
                    // in from off-screen instead of appearing at its laid-out spot.
                    MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupStartYPos, _failPopupYPos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
                    _failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);

                    _failPopup.SetActive(true);

                    _failPopupDeadImg.SetActive(true);
                    _failPopupZero.SetActive(false);
                    _rewardAdsButton.SetActive(false);
                    break;
                case InGamePopupType.Fail_Arrow:
                    MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupStartYPos, _failPopupYPos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
                    _failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);

                    _failPopup.SetActive(true);

                    _failPopupDeadImg.SetActive(false);
                    _failPopupZero.SetActive(true);

                    // The reward button on an out-of-arrows failure needs three things together:
                    // the level's fail sum above a game setting value, a ready rewarded ad, and no
                    // continue used yet. It then shows how many arrows a continue adds.
                    if (DataMgr.Instance.GetFailCancelSum(InGameMgr.instance.GetCurrentLevel()) > DataMgr.Instance.GetGameSettingData(11)
                        && PluginMgr.Instance.RewardAdsReady() && InGameMgr.instance.IsUsedContinue() == false)
                    {
                        _rewardAdsButton.SetActive(true);
                        _arrowFailaddArrowNumberCtrl.SetNumber(DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.ContinueArrowCount), 0);
                    }
                    else
                    {
                        _rewardAdsButton.SetActive(false);
                    }
                    break;
                case InGamePopupType.Continue:
                    // The continue popup scales from 0 to index 1. When that ends,
                    // NoticeContinuePopupAniEnd starts counting the number down from 10.
                    _continuePopupMovingCtrl.SetScale(0);
                    _continuePopupMovingCtrl.StartScale(1, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
                    _continuePopupCountNumber.SetNumber(10, 0);

                    _continuePopup.SetActive(true);
                    // Saves the best score as it stands before any continue, so the ModeEnd result
                    // can pass it back to InGameMgr.
                    _modeRecordChangeInfo.beforeContinueBestScore = InGameMgr.instance.GetModeBeforeBestScore();
                    break;
                case InGamePopupType.ModeEnd:
                    MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupStartYPos, _failPopupYPos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
                    _failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);

                    _failPopup.SetActive(true);

                    _failPopupDeadImg.SetActive(false);
                    _failPopupZero.SetActive(false);

                    _modeScore.SetActive(true);
                    // Both animator triggers are cleared before tIdle is set, so a leftover tNew
                    // cannot play as this popup opens.
                    _modeBestScoreAnimator.ResetTrigger("tNew");
                    _modeBestScoreAnimator.ResetTrigger("tIdle");
                    _modeNewBestEffect.SetActive(false);

                    if (_modeRecordChangeInfo.beforeContinueBestScore != -1)
                    {
                        InGameMgr.instance.ResetModeBeforeBesetScoreContinue(_modeRecordChangeInfo.beforeContinueBestScore);
                    }

                    // Ranks come from DataMgr score thresholds; the medal starts at the old rank
                    // and may animate to the new one later in UpdateNewRecordEffect.
                    int beforeRank = DataMgr.Instance.GetDefenceRank(InGameMgr.instance.GetModeBeforeBestScore());
                    int newRank = DataMgr.Instance.GetDefenceRank(InGameMgr.instance.GetModeScore());
                    _defenceMedalCtrl.SetIconImg(beforeRank);
                    _modeBestScoreAnimator.SetTrigger("tIdle");

                    _defenceTipText.SetActive(false);

                    // Uses the higher of the two ranks: with before rank 1 and new rank 2, maxRank
                    // is 2, and the hint points at rank 3.
                    int maxRank = beforeRank;
                    if(newRank > beforeRank)
                    {
                        maxRank = newRank;
                    }

                    // Below the last rank, the points needed are the next threshold minus the
                    // higher of this score and the old best. With a next threshold of 5000, a
                    // score of 3200 and a best of 2800, the hint says 1800.
                    if(maxRank < DataMgr.Instance.GetDefenceRankCount()-1)
                    {
                        _modeRecordChangeInfo.highestRank = false;
                        int score = InGameMgr.instance.GetModeScore();

                        if(InGameMgr.instance.GetModeBeforeBestScore() > score)
                        {
                            score = InGameMgr.instance.GetModeBeforeBestScore();
                        }

                        score = DataMgr.Instance.GetDefenceRankScore(maxRank + 1) - score;

                        _defenceNextGradeTextCtrl.text = GetDefenceNextGradeString(score);
                    }
                    else
                    {
                        _modeRecordChangeInfo.highestRank = true;
                    }

                    // A strict improvement counts as a new record; both numbers start at the old
                    // best and the current one counts up after the slide-in. A tie or lower score
                    // takes the else branch and shows final values at once.
                    if (InGameMgr.instance.GetModeBeforeBestScore() < InGameMgr.instance.GetModeScore())
                    {
                        _modeRecordChangeInfo.newRecord = true;
                        _modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.Reday;
                        _modeBestScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeBeforeBestScore(), 0);
                        _modeCurrentScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeBeforeBestScore(), 0);

                        // The medal animation is queued only when the rank index really changed.
                        if(beforeRank != newRank)
                        {
                            _modeRecordChangeInfo.changeMedal = true;
                            _modeRecordChangeInfo.newRankIdx = newRank;
                        }
                        else
                        {
                            _modeRecordChangeInfo.changeMedal = false;
                        }
                    }
                    else
                    {
                        _modeRecordChangeInfo.newRecord = false;
                        _modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.NoRecord;
                        _modeRecordChangeInfo.changeMedal = false;
                        _modeBestScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeBeforeBestScore(), 0);
                        _modeCurrentScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeScore(), 0);

                        // The tip is shown only without a new record, below the top rank, and
                        // while the last cleared level is under 60% of the max level, for example
                        // below 60 out of 100.
                        if (_modeRecordChangeInfo.highestRank == false
                            && DataMgr.Instance.GetLastClearLevel() < DataMgr.Instance.GetMaxLevel() * 0.6f)
                        {
                            _defenceTipText.SetActive(true);
                        }
                    }
                    _rewardAdsButton.SetActive(false);
                    break;
                // Slides the success popup down from above and fills the current result, the star
                // goals, the previous best and the new-record badges.
                case InGamePopupType.Success:
                    MyUtil.InitValueWithTimeRatio(ref _successPopupMoveInfo, _successPopupStartYPos, _successPopupYPos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
                    _successPopupRectTranform.anchoredPosition3D = new Vector3(_successPopupRectTranform.anchoredPosition3D.x, _successPopupMoveInfo._currentV, _successPopupRectTranform.anchoredPosition3D.z);

                    _successPopup.SetActive(true);

                    _successPopupHaveArrowNumberMgr.SetNumber(InGameMgr.instance.GetHaveArrowCount(), 0);
                    _successPopupMaxArrowNumberMgr.SetNumber(InGameMgr.instance.GetMaxArrowCount(), 0);

                    // A used continue adds arrows that were also fired, so they are counted as
                    // used and shown as a plus figure.
                    int continueArrowPlus = 0;
                    if (InGameMgr.instance.IsUsedContinue())
                    {
                        _addArrowPlus.SetActive(true);
                        continueArrowPlus += DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.ContinueArrowCount);
                        _addArrowNumberCtrl.SetNumber(continueArrowPlus, 0);
                    }

                    // Arrows used equal max minus remaining plus continue arrows: max 20, 8 left
                    // and a continue of 5 gives 17.
                    int useArrowCount = InGameMgr.instance.GetMaxArrowCount() - InGameMgr.instance.GetHaveArrowCount() + continueArrowPlus;

                    // One star for clearing, plus what DataMgr grants for arrows used and play
                    // time.
                    _successStarCount = 1 + DataMgr.Instance.GetStageAddStarCount(InGameMgr.instance.GetCurrentLevel(),
                        useArrowCount,
                        InGameMgr.instance.GetPlayTime());

                    float curPlayTime = InGameMgr.instance.GetPlayTime();
                    int min = (int)curPlayTime / 60;
                    _successPopupTimeMinNumberMgr.SetNumber(min, 0);
                    int sec = (int)curPlayTime % 60;
                    // Hundredths come from scaling by 100 before the modulo: 83.456 seconds gives
                    // min 1, sec 23 and msec 45.
                    int msec = (int)(curPlayTime *100) %100;
                    _successPopupTimeSecNumberMgr.SetNumber(sec, msec);

                    _arrowScoreNumberMgr.SetNumber(DataMgr.Instance.GetArrowScore(useArrowCount), 0);
                    _timeScoreNumberMgr.SetNumber(DataMgr.Instance.GetTimeScore(curPlayTime), 0);

                   
                    // The arrow star goal uses the same "max minus allowed use" form as the menu
                    // popup.
                    MyNumber popupNumber = _arrowCountStar_haveArrowNumber.GetComponent<MyNumber>();
                    popupNumber.SetNumber(InGameMgr.instance.GetMaxArrowCount() - DataMgr.Instance.GetStageStarConditionUseArrowCount(InGameMgr.instance.GetCurrentLevel()), 0);
                    popupNumber = _arrowCountStar_maxArrowNumber.GetComponent<MyNumber>();
                    popupNumber.SetNumber(InGameMgr.instance.GetMaxArrowCount(), 0);

                    // The arrow check uses the same used-arrow count as the star calculation,
                    // continue arrows included, and passes when it does not exceed the allowed
                    // count.
                    if (InGameMgr.instance.GetMaxArrowCount() - InGameMgr.instance.GetHaveArrowCount() + continueArrowPlus <= DataMgr.Instance.GetStageStarConditionUseArrowCount(InGameMgr.instance.GetCurrentLevel()))
                    {
                        _arrowCountStarCheck.SetActive(true);
                    }
                    else
                    {
                        _arrowCountStarCheck.SetActive(false);
                    }

                    int limitTimeSeconds = DataMgr.Instance.GetStageStarConditionPlaySecond(InGameMgr.instance.GetCurrentLevel());
                    popupNumber = _timeLimitStar_MinNumber.GetComponent<MyNumber>();
                    popupNumber.SetNumber(limitTimeSeconds / 60, 0);
                    popupNumber = _timeLimitStar_SecNumber.GetComponent<MyNumber>();
                    popupNumber.SetNumber(limitTimeSeconds % 60, 0);

                    // The time check passes when play time is at or under the limit, so clearing
                    // in exactly the limit still earns it.
                    if (curPlayTime <= limitTimeSeconds)
                    {
                        _timeLimitStarCheck.SetActive(true);
                    }
                    else
                    {
                        _timeLimitStarCheck.SetActive(false);
                    }

                    popupNumber = _bestArrowHave.GetComponent<MyNumber>();
                    // The previous best is shown with the same formulas as the current result, so
                    // both rows can be compared directly.
                    InGameMgr.BeforeLevelBestScore beforeInfo = InGameMgr.instance.GetBeforeBestRecord();

                    popupNumber.SetNumber(InGameMgr.instance.GetMaxArrowCount() - beforeInfo.useArrow, 0);
                    popupNumber = _bestArrowMax.GetComponent<MyNumber>();
                    popupNumber.SetNumber(InGameMgr.instance.GetMaxArrowCount(), 0);
                    _bestArrowScoreNumberMgr.SetNumber(DataMgr.Instance.GetArrowScore(beforeInfo.useArrow), 0);

                    min = (int)beforeInfo.clearTime / 60;
                    popupNumber = _bestTimeMin.GetComponent<MyNumber>();
                    popupNumber.SetNumber(min, 0);
                    sec = (int)beforeInfo.clearTime % 60;
                    msec = (int)(beforeInfo.clearTime * 100) % 100;
                    popupNumber = _bestTimeSec.GetComponent<MyNumber>();
                    popupNumber.SetNumber(sec, msec);
                    _bestTimeScoreNumberMgr.SetNumber(DataMgr.Instance.GetTimeScore(beforeInfo.clearTime), 0);


                    switch (_successPopupNewRecordType)
                    {
                        case DataMgr.ClearLevelNewRecordType.None:
                            _successPopupNewArrowCountImg.SetActive(false);
                            _successPopupNewTimeCountImg.SetActive(false);
                            break;
                        case DataMgr.ClearLevelNewRecordType.Arrow:
                            _successPopupNewArrowCountImg.SetActive(true);
                            _successPopupNewTimeCountImg.SetActive(false);
                            break;
                        case DataMgr.ClearLevelNewRecordType.Time:
                            _successPopupNewArrowCountImg.SetActive(false);
                            _successPopupNewTimeCountImg.SetActive(true);
                            break;
                        // A first clear (New) lights both badges, the same as beating both
                        // records.
                        case DataMgr.ClearLevelNewRecordType.New:
                        case DataMgr.ClearLevelNewRecordType.All:
                            _successPopupNewArrowCountImg.SetActive(true);
                            _successPopupNewTimeCountImg.SetActive(true);
                            break;
                    }

                    // Level progress and the Next button are skipped during replay.
                    if (DataMgr.Instance._replayDataMgr.NowReplaying() == false)
                    {
                        SetSkillOpenStateInfo();
                        _nextButton.SetActive(true);
                    }
                    else
                    {
                        _nextButton.SetActive(false);
                    }
                    break;

                // The review popup opens by growing its scale from 0 to 1, not by sliding.
                case InGamePopupType.Review:
                    MyUtil.InitValueWithTimeRatio(ref _reviewPopupMoveInfo, 0, 1, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
                    _reviewPopupRT.localScale = new Vector3(_reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV);

                    _reviewPopup.SetActive(true);
                    break;
            }
        }
        else
        {
            // Closing fades the backdrop to 0 and starts each popup's reverse tween; the
            // Update*Animation methods hide the objects when the tweens end.
            MyUtil.InitValueWithTimeRatio(ref _popupPanelAniInfo, _popupPanelAlpha, 0, _menuPopupButtonAniTime);
            switch (popupType)
            {
                case InGamePopupType.None:
                    break;
                case InGamePopupType.Menu:
                    SetMenuPopupButtonsAnimation(false);
                    break;
                case InGamePopupType.Fail_Dead:
                    // Fail, ModeEnd and Success all slide back to their off-screen start Y;
                    // reaching it is how their update methods recognise a finished close.
                    MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupYPos, _failPopupStartYPos, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
                    _failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
                    break;
                case InGamePopupType.Fail_Arrow:
                    MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupYPos, _failPopupStartYPos, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
                    _failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
                    break;
                case InGamePopupType.Continue:
                    // Scaling the continue popup to index 0 ends in NoticeContinuePopupAniEnd's
                    // close branch.
                    _continuePopupMovingCtrl.StartScale(0, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
                    break;
                case InGamePopupType.ModeEnd:
                    MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupYPos, _failPopupStartYPos, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
                    _failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
                    break;
                case InGamePopupType.Success:
                    MyUtil.InitValueWithTimeRatio(ref _successPopupMoveInfo, _successPopupYPos, _successPopupStartYPos, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
                    _successPopupRectTranform.anchoredPosition3D = new Vector3(_successPopupRectTranform.anchoredPosition3D.x, _successPopupMoveInfo._currentV, _successPopupRectTranform.anchoredPosition3D.z);
                    break;
                case InGamePopupType.Review:
                    // The review popup shrinks to 0.3, not 0; any target other than 1 is treated
                    // as a close in UpdateReviewPopupAnimation.
                    MyUtil.InitValueWithTimeRatio(ref _reviewPopupMoveInfo, 1, 0.3f, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
                    break;
            }
            // Cleared at once, although the close tweens are still running; _waitButtonAnimation
            // is not set in this branch.
            _popupType = InGamePopupType.None;
        }
    }

    /// <summary>
    /// Starts the X and Y tweens of all four menu buttons with the same duration and parameters, so
    /// they move in lockstep and the exit button's tween can stand for all of them.
    /// </summary>
    public void SetMenuPopupButtonsAnimation(bool showFlag)
    {
        // Blocks other buttons until the exit button's tween ends.
        _waitButtonAnimation = true;
        if (showFlag)
        {
            MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveInfo, _menuPopupButtonStartX, _exitButtonXpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveYInfo, _menuPopupButtonStartY, _exitButtonYpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);

            _exitRectTranform.anchoredPosition3D = new Vector3(_exitButtonMoveInfo._currentV, _exitButtonMoveYInfo._currentV, _exitRectTranform.anchoredPosition3D.z);

            MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveInfo, _menuPopupButtonStartX, _resumeButtonXpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveYInfo, _menuPopupButtonStartY, _resumeButtonYpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);

            _resumeRectTranform.anchoredPosition3D = new Vector3(_resumeButtonMoveInfo._currentV, _resumeButtonMoveYInfo._currentV, _resumeRectTranform.anchoredPosition3D.z);

            MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveInfo, _menuPopupButtonStartX, _restartButtonXpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveYInfo, _menuPopupButtonStartY, _restartButtonYpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);

            _restartRectTranform.anchoredPosition3D = new Vector3(_restartButtonMoveInfo._currentV, _restartButtonMoveYInfo._currentV, _restartRectTranform.anchoredPosition3D.z);

            MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveInfo, _menuPopupButtonStartX, _optionButtonXpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveYInfo, _menuPopupButtonStartY, _optionButtonYpos, _menuPopupButtonAniTime, 0, _menuPopupOpenElaR, _menuPopupOpenElaTiming);

            _optionRectTranform.anchoredPosition3D = new Vector3(_optionButtonMoveInfo._currentV, _optionButtonMoveYInfo._currentV, _optionRectTranform.anchoredPosition3D.z);

            // The menu becomes active only after every button has been placed at the start point,
            // so nothing appears at its laid-out spot for a frame.
            _menuPopup.SetActive(true);
        }
        else
        {
            // Closing reverses each pair toward the shared start point;
            // UpdateMenuPopupButtonsAnimation hides the menu and unpauses when the exit button
            // arrives there.
            MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveInfo, _exitButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveYInfo, _exitButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);

            MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveInfo, _resumeButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveYInfo, _resumeButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);

            MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveInfo, _restartButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveYInfo, _restartButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);

            MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveInfo, _optionButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
            MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveYInfo, _optionButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
        }
    }

    /// <summary>
    /// Deactivates the option sub-popup once its close scale has reached index 0; other scale ends
    /// leave it alone.
    /// </summary>
    public void NoticeOptionSubPopupScale()
    {
        if (_optionSubPopupMovingCtrl.GetCurrentScaleIdx() == 0)
        {
            _optionSubPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the option sub-popup only when inactive, after syncing its toggles and sliders with
    /// saved options, and closes it only when active. A repeat call in the same direction does
    /// nothing.
    /// </summary>
    private void SetActiveOptionSubPopup(bool active)
    {
        if(_optionSubPopup.activeSelf == false && active)
        {
            SyncBGMFlag();
            SyncFXFlag();
            SyncShadowFlag();
            SyncBloodEffect();

            float fSensitivity = DataMgr.Instance.GetJosystickSensitivity();
            // Sensitivity 0.2 to 1.0 maps to slider 0 to 1: a saved 0.6 gives (0.6 - 0.2) / 0.8 =
            // 0.5. The number shows the whole part and the hundredths, here 0 and 60.
            _joystickSensitivitySlider.value = (fSensitivity - 0.2f) / 0.8f;
            _joystickSensitivityNumberCtrl.SetNumber((int)fSensitivity, (int)(fSensitivity*100) % 100 );
            
            // Joystick scale 0.5 to 1.0 maps to slider 0 to 1, and the preview image is scaled to
            // match.
            _joystickSizeSlider.value = (DataMgr.Instance.GetJoystickScale()-0.5f) / 0.5f;
            _joystickImage.transform.localScale = Vector3.one * DataMgr.Instance.GetJoystickScale();

            _optionSubPopup.SetActive(true);

            _optionSubPopupMovingCtrl.SetScale(0);
            _optionSubPopupMovingCtrl.StartScale(1, 0, 0.05f, 0.7f);
        }
        else if(_optionSubPopup.activeSelf && !active)
        {
            _optionSubPopupMovingCtrl.StartScale(0, 0, -0.05f, 0.4f);
        }
        
    }

    public void SyncBGMFlag()
    {
        _bgmOnImg.SetActive(DataMgr.Instance.GetBGMFlag());
        _bgmOffImg.SetActive(!DataMgr.Instance.GetBGMFlag());
    }

    public void SyncFXFlag()
    {
        _fxOnImg.SetActive(DataMgr.Instance.GetFXFlag());
        _fxOffImg.SetActive(!DataMgr.Instance.GetFXFlag());
    }

    public void SyncShadowFlag()
    {
        _shadowOnImg.SetActive(DataMgr.Instance.GetShadowFlag());
        _shadowOffImg.SetActive(!DataMgr.Instance.GetShadowFlag());
    }

    /// <summary>
    /// Exactly one of the red and black images is active, following the saved blood-effect flag.
    /// </summary>
    public void SyncBloodEffect()
    {
        if(DataMgr.Instance.GetBloodEffectFlag())
        {
            _bloodRed.SetActive(true);
            _bloodBlack.SetActive(false);
        }
        else
        {
            _bloodRed.SetActive(false);
            _bloodBlack.SetActive(true);
        }
    }

    public void OnClickBloodTypeButton()
    {
        DataMgr.Instance.SetBloodEffectFlag(!DataMgr.Instance.GetBloodEffectFlag());
        SyncBloodEffect();
    }
    
    /// <summary>
    /// Slider handler: maps the slider back to sensitivity, shows it and stores it in DataMgr; it
    /// is written to disk only by OnClickOptionSubpopupExit.
    /// </summary>
    public void OnClickJoystickSensitivity()
    {
        // Slider 0.5 gives 0.2 + 0.8 × 0.5 = 0.6.
        float curSensitivity = 0.2f + 0.8f * _joystickSensitivitySlider.value;
        // Values above 0.99 are snapped to 1 so the top of the slider stores exactly 1.0, shown as
        // 1 and 0.
        if (curSensitivity > 0.99)
        {
            curSensitivity = 1f;
        }

        _joystickSensitivityNumberCtrl.SetNumber((int)curSensitivity, (int)(curSensitivity * 100) % 100);
        DataMgr.Instance.SetJoystickSensitivity(curSensitivity);
    }

    /// <summary>
    /// Slider 0 gives scale 0.5 and slider 1 gives 1.0. The in-game joystick gets the new scale
    /// through SyncScale when the sub-popup is closed.
    /// </summary>
    public void OnClickJoystickSize()
    {
        float curScale = 0.5f + 0.5f * _joystickSizeSlider.value;

        DataMgr.Instance.SetJoystickScale(curScale);
        _joystickImage.transform.localScale = Vector3.one * curScale;
    }

    /// <summary>
    /// Lays out the level-progress bar for the unlock segment containing the current level and
    /// arms, but does not start, the cursor tween. It only does this on a first clear, when the
    /// current level is beyond the last level cleared before.
    /// </summary>
    private void SetSkillOpenStateInfo()
    {
        if (InGameMgr.instance.BeforeLastClearLevel() < InGameMgr.instance.GetCurrentLevel())
        {
            int checkOpenLevel = -1;

            // Finds the first skill-open level at or above the current level; the segment runs
            // from the previous open level plus one, or 0 for the first, up to it. With open
            // levels 4 and 9 and current level 6, the segment is 5 to 9.
            int curCheckSkillFirstLevel = DataMgr.Instance.GetSkillOpenLevel(0);
            for (int i = 0; i < DataMgr.Instance.GetSkillOpenLevelListCount(); i++)
            {
                if (InGameMgr.instance.GetCurrentLevel() <= DataMgr.Instance.GetSkillOpenLevel(i))
                {
                    if (i > 0)
                    {
                        curCheckSkillFirstLevel = DataMgr.Instance.GetSkillOpenLevel(i - 1) + 1;
                    }
                    else
                    {
                        curCheckSkillFirstLevel = 0;
                    }
                    checkOpenLevel = DataMgr.Instance.GetSkillOpenLevel(i);
                    break;
                }
            }

            // If the current level is past every open level, no segment exists and the panel stays
            // hidden.
            if (checkOpenLevel != -1)
            {
                // Segment 5 to 9 gives 5 steps; with a 500-unit track each step is 100 units, and
                // level 6 has index 1.
                int count = checkOpenLevel - curCheckSkillFirstLevel + 1;
                float levelInterval = _playerIconRunLength / count;

                int levelIdx = InGameMgr.instance.GetCurrentLevel() - curCheckSkillFirstLevel;

                // Clones the marker template count - 1 times at each inner step, so 5 steps place
                // 4 markers, at 100, 200, 300 and 400 units.
                for (int i = 0; i < count - 1; i++)
                {
                    GameObject addPoint = Instantiate(_skillOpenLevelPoint, _skillOpenLevelPoint.transform.parent);
                    RectTransform addPointRT = addPoint.GetComponent<RectTransform>();

                    float x = _playerIconCursirFirstX + levelInterval * (i + 1);

                    addPointRT.anchoredPosition3D = new Vector3(x, _skillOpenLevelPointRT.anchoredPosition3D.y, _skillOpenLevelPointRT.anchoredPosition3D.z);
                    addPoint.SetActive(true);
                }

                // The cursor tween runs over 1 second from this level's step to the next, for
                // example from 100 to 200 units.
                MyUtil.InitValueWithTimeRatio(ref _playerLevelEffectInfo, levelInterval * levelIdx, levelInterval * (levelIdx + 1), 1, 0.2f, 0, 0);
                _playerIconCursirRT.anchoredPosition3D = new Vector3(_playerIconCursirFirstX + levelInterval * levelIdx, _playerIconCursirRT.anchoredPosition3D.y, _playerIconCursirRT.anchoredPosition3D.z);
                // Cursor and bar start at the current level's step, and the bar fill is the
                // fraction of the track: 100 / 500 = 0.2.
                _playerExpBarImage.fillAmount = levelInterval * levelIdx / _playerIconRunLength;

                // The tween stays stopped until the success star sequence or the ModeEnd slide-in
                // sets _isChanging, and clearing _clearEffectDone holds the Next button until
                // then.
                _playerLevelEffectInfo._isChanging = false;
                _clearEffectDone = false;

                // EndIdx from DataMgr means no skill opens at that level, so the level-up icon is
                // shown instead of a skill icon.
                int newOpenSkill = DataMgr.Instance.GetOpenSkillInClearLevel(checkOpenLevel);

                if (newOpenSkill != (int)InGameMgr.SkillType.EndIdx)
                {
                    _skillOpenIconBGImage.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(newOpenSkill);

                    int skillCurLevel = DataMgr.Instance.GetOpenSkillLevelInClearLevel(checkOpenLevel, newOpenSkill);

                    // A negative level from DataMgr is treated as level 0 for picking the sprite.
                    if(skillCurLevel < 0)
                    {
                        skillCurLevel = 0;
                    }

                    _skillOpenIconImage.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(newOpenSkill, skillCurLevel);
                    _skillLevelUpIcon.SetActive(false);
                    _skillOpenIcon.SetActive(true);
                }
                else
                {
                    _skillLevelUpIcon.SetActive(true);
                    _skillOpenIcon.SetActive(false);
                }

                _playerLevelInfo.SetActive(true);

                // Shows the new-skill notice if DataMgr reports a skill selection at the current
                // level.
                bool selectSkill = DataMgr.Instance.GetSelectSkillInClearLevel(InGameMgr.instance.GetCurrentLevel());
                if(selectSkill)
                {
                    _skillNewSelectSkillNoti.SetActive(true);
                }                
            }
            else
            {
                _playerLevelInfo.SetActive(false);
            }
        }
        else
        {
            _playerLevelInfo.SetActive(false);
        }
    }

    /// <summary>
    /// Arms an experience-bar tween from the old experience to old plus gained over 1 second and
    /// shows the panel with the bar at the old fill; like SetSkillOpenStateInfo it leaves the tween
    /// stopped.
    /// </summary>
    private void SetPlayerLevelInfo()
    {
        InGameMgr.PlayerLevelUpInfo curInfo = InGameMgr.instance.GetLevelUpInfo();

        MyUtil.InitValueWithTimeRatio(ref _playerLevelEffectInfo, curInfo.beforeExp, curInfo.beforeExp + curInfo.addExp, 1, 0.2f, 0, 0);

        _playerLevelInfo.SetActive(true);

        float totalExp = DataMgr.Instance.GetLevelUpExpWithLevel(curInfo.beforeLevel);

        // With 40 of 100 experience the bar starts at 0.4.
        _playerExpBarImage.fillAmount = curInfo.beforeExp / totalExp;

        _playerLevelEffectInfo._isChanging = false;
        _clearEffectDone = false;

        if(curInfo.newSelectSkill)
        {
            _skillNewSelectSkillNoti.SetActive(true);
        }
    }


    /// <summary>
    /// Maps the Escape key, the Android back button, to the action for whatever is on screen. A
    /// tutorial waiting for OK takes priority, and nothing happens while a transition runs.
    /// </summary>
    private void UpdateAndroidBackButton()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (TutorialMgr.Instance.WaitOkButton())
            {
                TutorialMgr.Instance.EndTutorial(TutorialData.CompleteType.OKButton);
                return;
            }
            else if (_waitButtonAnimation == false)
            {
                switch(_popupType)
                {
                    case InGamePopupType.None:
                        OnClickMenuButton();
                        break;
                    case InGamePopupType.Menu:
                        // Inside the menu, back closes the option sub-popup first and only resumes
                        // the game when the sub-popup is not active.
                        if (_optionSubPopup.activeSelf)
                        {
                            OnClickOptionSubpopupExit();
                        }
                        else
                        {
                            OnClickResumeButton();
                        }
                        break;
                    case InGamePopupType.Fail_Dead:
                        OnClickEXITButton();
                        break;
                    case InGamePopupType.Fail_Arrow:
                        OnClickEXITButton();
                        break;
                    case InGamePopupType.Success:
                        OnClickNextButton();
                        break;
                    case InGamePopupType.Review:
                        OnClickReviewPopupEnd();
                        break;
                    case InGamePopupType.ModeEnd:
                        OnClickEXITButton();
                        break;
                    case InGamePopupType.Continue:
                        OnClickContinueCancel();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Steps the backdrop fade and every popup and progress tween once per frame.
    /// </summary>
    private void UpdatePopupAni()
    {
        if (_popupPanelAniInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _popupPanelAniInfo, Time.deltaTime);
            _popupPanelImg.color = new Color(_popupPanelImg.color.r, _popupPanelImg.color.g, _popupPanelImg.color.b, _popupPanelAniInfo._currentV);
        }

        UpdateMenuPopupButtonsAnimation();
        UpdateFailPopupAnimation();
        UpdateSuccessPopupAnimation();
        UpdateReviewPopupAnimation();
        UpdateSkillOpenStateAnimation();
    }

    /// <summary>
    /// All eight button tweens are stepped only while the exit button's X tween is changing; they
    /// share its start time and duration, so they end on the same frame.
    /// </summary>
    private void UpdateMenuPopupButtonsAnimation()
    {
        if (_exitButtonMoveInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _exitButtonMoveInfo, Time.deltaTime);
            MyUtil.UpdateValueWithTimeRatio(ref _exitButtonMoveYInfo, Time.deltaTime);

            _exitRectTranform.anchoredPosition3D = new Vector3(_exitButtonMoveInfo._currentV, _exitButtonMoveYInfo._currentV, _exitRectTranform.anchoredPosition3D.z);


            MyUtil.UpdateValueWithTimeRatio(ref _resumeButtonMoveInfo, Time.deltaTime);
            MyUtil.UpdateValueWithTimeRatio(ref _resumeButtonMoveYInfo, Time.deltaTime);

            _resumeRectTranform.anchoredPosition3D = new Vector3(_resumeButtonMoveInfo._currentV, _resumeButtonMoveYInfo._currentV, _resumeRectTranform.anchoredPosition3D.z);

            MyUtil.UpdateValueWithTimeRatio(ref _restartButtonMoveInfo, Time.deltaTime);
            MyUtil.UpdateValueWithTimeRatio(ref _restartButtonMoveYInfo, Time.deltaTime);

            _restartRectTranform.anchoredPosition3D = new Vector3(_restartButtonMoveInfo._currentV, _restartButtonMoveYInfo._currentV, _restartRectTranform.anchoredPosition3D.z);

            MyUtil.UpdateValueWithTimeRatio(ref _optionButtonMoveInfo, Time.deltaTime);
            MyUtil.UpdateValueWithTimeRatio(ref _optionButtonMoveYInfo, Time.deltaTime);

            _optionRectTranform.anchoredPosition3D = new Vector3(_optionButtonMoveInfo._currentV, _optionButtonMoveYInfo._currentV, _optionRectTranform.anchoredPosition3D.z);


            // A finished tween unblocks the buttons; if the exit button has come back to the start
            // X the menu has closed, so the game resumes and the menu and backdrop are hidden.
            if (!_exitButtonMoveInfo._isChanging)
            {
                _waitButtonAnimation = false;

                if (_exitButtonMoveInfo._targetV == _menuPopupButtonStartX)
                {
                    InGameMgr.instance.SetPause(false);
                    _menuPopup.SetActive(false);
                    _popupPanel.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Scale-end handler for the continue popup. At index 1 (opened) it starts the countdown to 0;
    /// otherwise the popup has closed and the result of the choice follows.
    /// </summary>
    public void NoticeContinuePopupAniEnd()
    {
        if (_continuePopupMovingCtrl.GetCurrentScaleIdx() == 1)
        {
            _continuePopupCountNumber.SetChangeTargetNumber(0, 1);
        }
        else
        {
            // After closing, a chosen continue plays the ads-info text move; a cancel or timeout
            // opens the ModeEnd result.
            _waitButtonAnimation = false;
            _popupPanel.SetActive(false);
            _continuePopup.SetActive(false);

            if (_selectContinue)
            {
                _continuePopupAdsInfoText.SetActive(true);
                _continuePopupAdsInfoTextCtrl.SetPosition(0);
                _continuePopupAdsInfoTextCtrl.StartMove(1, 0, 0.06f, 0.8f);                
                SoundMgr.Instance.PlayFX(4, 1f);
            }
            else
            {
                SetActivePopup(InGamePopupType.ModeEnd, true);
            }
        }
    }

    /// <summary>
    /// The countdown reaching 0 behaves like pressing cancel, so it is ignored while
    /// _waitButtonAnimation is set.
    /// </summary>
    public void NoticeContinueCountEnd()
    {
        OnClickContinueCancel();
    }

    /// <summary>
    /// The ads-info text moves from position 0 to 1, then from 1 to 2; at 2 it is hidden and, in
    /// Story mode, the continue arrows are granted with effects.
    /// </summary>
    public void NoticeAdsInfoTextMovingEnd()
    {
        if (_continuePopupAdsInfoTextCtrl.GetCurrentPosition() == 1)
        {
            _continuePopupAdsInfoTextCtrl.StartMove(2, 3, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
        }
        else if (_continuePopupAdsInfoTextCtrl.GetCurrentPosition() == 2)
        {
            _continuePopupAdsInfoText.SetActive(false);

            if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
            {
                SoundMgr.Instance.PlayFX(3, 1f);
                SoundMgr.Instance.PlayFX(6, 1f);
                _arrowAddEffect.SetActive(true);
                _arrowAddParticle.Play();

                InGameMgr.instance.ContinueArrowUp();
            }
        }
    }

    /// <summary>
    /// Advances the new-record reveal: count-up, delay, new-best effect, optional medal change,
    /// then the next-grade hint when one applies.
    /// </summary>
    private void UpdateNewRecordEffect()
    {
        switch (_modeRecordChangeInfo.state)
        {
            case ModeRecordChangeInfo.ModeRecordChangeState.NoRecord:
                break;
            case ModeRecordChangeInfo.ModeRecordChangeState.Reday:
                break;
            case ModeRecordChangeInfo.ModeRecordChangeState.CurrentNumberUp:
                if (!_modeCurrentScoreNumberMgr.ChangingNumber())
                {                    
                    SoundMgr.Instance.StopFX(8);
                    // Once the count-up stops, the count sound is stopped and the new-best effect
                    // waits 0.8 seconds.
                    _modeRecordChangeInfo.delayTime = 0.8f;
                    _modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.NewBestEffect;
                }
                break;
            case ModeRecordChangeInfo.ModeRecordChangeState.NewBestEffect:
                if (_modeRecordChangeInfo.delayTime > 0)
                {
                    // The delay is counted in InGameMgr's delta time, and the effect fires on the
                    // frame it reaches zero or below.
                    _modeRecordChangeInfo.delayTime -= InGameMgr.instance.GetInGameDeltaTime();
                    if(_modeRecordChangeInfo.delayTime <= 0)
                    {
                       _modeBestScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeScore(), 0);
                        _modeNewBestEffect.SetActive(true);
                        _modeNewBesetEffectParticle.Play();
                        _modeBestScoreAnimator.SetTrigger("tNew");
                        SoundMgr.Instance.PlayFX(7, 1f);

                        // A medal change plays first, and the hint waits for the MedalEffect
                        // state; otherwise the hint is shown right away.
                        if (_modeRecordChangeInfo.changeMedal)
                        {
                            _defenceMedalCtrl.PlayChangeEffect(1.2f, _modeRecordChangeInfo.newRankIdx, false);
                            _modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.MedalEffect;
                        }
                        else
                        {
                            _modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.End;

                            if(_modeRecordChangeInfo.highestRank == false)
                            {
                                SetActiveNextDefenceGrade();
                            }
                        }
                    }
                }
                break;
            // When the medal animation has finished, the new rank index goes to the achievement
            // check and the reveal ends.
            case ModeRecordChangeInfo.ModeRecordChangeState.MedalEffect:
                if (!_defenceMedalCtrl.ChangingRank())
                {
                    MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.ModeGrade, 0, _modeRecordChangeInfo.newRankIdx);
                    _modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.End;

                    if (_modeRecordChangeInfo.highestRank == false)
                    {
                        SetActiveNextDefenceGrade();
                    }
                }
                break;
            case ModeRecordChangeInfo.ModeRecordChangeState.End:
                break;
        }
        
    }

    private void SetActiveNextDefenceGrade()
    {
        _defenceNextGrade.SetActive(true);
    }

    /// <summary>
    /// Runs the new-record reveal every frame, then steps the fail popup slide used by Fail_Dead,
    /// Fail_Arrow and ModeEnd.
    /// </summary>
    private void UpdateFailPopupAnimation()
    {
        UpdateNewRecordEffect();

        if (_failPopupMoveInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _failPopupMoveInfo, Time.deltaTime);
            _failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);

            // During a ModeEnd slide the level-progress panel moves by the same offset: at -1200
            // against a laid-out 0 it sits 1200 below its own laid-out Y.
            if (_popupType == InGamePopupType.ModeEnd)
            {
                float dis = _failPopupRectTranform.anchoredPosition3D.y - _failPopupYPos;
                _playerLevelInfoTransform.anchoredPosition3D = new Vector3(_playerLevelInfoTransform.anchoredPosition3D.x, _playerLevelInfoYPos + dis, _playerLevelInfoTransform.anchoredPosition3D.z);
            }

            if (!_failPopupMoveInfo._isChanging)
            {
                _waitButtonAnimation = false;
                // Reaching the start Y means a close: play resumes and the popup and backdrop
                // hide. A continue picked on this popup then plays the ads-info text.
                if (_failPopupMoveInfo._targetV == _failPopupStartYPos)
                {
                    InGameMgr.instance.SetPause(false);
                    _failPopup.SetActive(false);
                    _popupPanel.SetActive(false);

                    if (_selectContinue)
                    {
                        _continuePopupAdsInfoText.SetActive(true);
                        _continuePopupAdsInfoTextCtrl.SetPosition(0);
                        _continuePopupAdsInfoTextCtrl.StartMove(1, 0, 0.06f, 0.8f);
                        SoundMgr.Instance.PlayFX(4, 1f);
                    }
                }
                else if (_popupType == InGamePopupType.ModeEnd)
                {
                    // When a ModeEnd slide-in ends with a new record, the current score counts up
                    // from the old best.
                    if (_modeRecordChangeInfo.newRecord)
                    {
                        // The gap passed to SetChangeTargetNumber is changed in steps: gaps under
                        // 2000 are doubled (1500 gives 3000), gaps from 2000 to 3999 become 4000,
                        // and larger gaps are passed as they are.
                        int gapScore = InGameMgr.instance.GetModeScore() - InGameMgr.instance.GetModeBeforeBestScore();
                        if (gapScore < 2000)
                        {
                            gapScore *= 2;
                        }
                        else if (gapScore < 4000)
                        {
                            gapScore = 4000;
                        }
                        _modeCurrentScoreNumberMgr.SetChangeTargetNumber(InGameMgr.instance.GetModeScore(), gapScore);
                        _modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.CurrentNumberUp;

                        SoundMgr.Instance.PlayFX(8, 1f);
                    }
                    else
                    {
                        if (_modeRecordChangeInfo.highestRank == false)
                        {
                            SetActiveNextDefenceGrade();
                        }
                    }

                    // The armed level-progress tween starts only if SetSkillOpenStateInfo left the
                    // panel visible.
                    if (_playerLevelInfo.activeSelf)
                    {
                        _playerLevelEffectInfo._isChanging = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Steps the success slide, moves the level panel with it, and on arrival either starts the
    /// star sequence or, after a close, opens a pending review or hides the backdrop.
    /// </summary>
    private void UpdateSuccessPopupAnimation()
    {
        if (_successPopupMoveInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _successPopupMoveInfo, Time.deltaTime);
            _successPopupRectTranform.anchoredPosition3D = new Vector3(_successPopupRectTranform.anchoredPosition3D.x, _successPopupMoveInfo._currentV, _successPopupRectTranform.anchoredPosition3D.z);

            // The level-progress panel keeps the same offset from the success popup as in the
            // layout while the popup slides.
            float dis = _successPopupRectTranform.anchoredPosition3D.y - _successPopupYPos;
            _playerLevelInfoTransform.anchoredPosition3D = new Vector3(_playerLevelInfoTransform.anchoredPosition3D.x, _playerLevelInfoYPos + dis, _playerLevelInfoTransform.anchoredPosition3D.z);

            if (!_successPopupMoveInfo._isChanging)
            {
                _waitButtonAnimation = false;
                if (_successPopupMoveInfo._targetV == _successPopupStartYPos)
                {
                    _successPopup.SetActive(false);

                    // A review flagged by CheckReviewPopup replaces the closing success popup, and
                    // the backdrop stays up for it.
                    if (InGameMgr.instance.GetWaitingReviewPopup())
                    {
                        DataMgr.Instance.SaveShowReviewPopup();
                        SetActivePopup(InGamePopupType.Review, true);
                    }
                    else
                    {
                        _popupPanel.SetActive(false);
                    }
                }
                else
                {
                    // The first star is lit when the slide-in ends; the coroutine adds the rest at
                    // 0.5-second steps.
                    _successPopupStar_1.SetActive(true);
                    SoundMgr.Instance.PlayFX(1, 1f);

                    StartCoroutine(WaitSuccessPopupStarActive());

                    // Story-only clear bookkeeping in DataMgr runs once the success slide-in has
                    // ended.
                    if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
                    {
                        DataMgr.Instance.CheckLevelClearCount();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Steps the review scale tween; a finished tween whose target is not 1 is a close, which
    /// clears the waiting flag and hides the sub-popups, the popup and the backdrop.
    /// </summary>
    private void UpdateReviewPopupAnimation()
    {
        if (_reviewPopupMoveInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _reviewPopupMoveInfo, Time.deltaTime);
            _reviewPopupRT.localScale = new Vector3(_reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV);

            if (!_reviewPopupMoveInfo._isChanging)
            {
                if (_reviewPopupMoveInfo._targetV != 1)
                {
                    InGameMgr.instance.SetWaitingReviewPopup(false);
                    _reviewPopupCtrl.SetActiveFeedbackPopup(false);
                    _reviewPopupCtrl.SetActiveRatingPopup(false);

                    _reviewPopup.SetActive(false);
                    _popupPanel.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Lights stars one per call, 0.5 seconds apart, calling itself while stars remain. With 3
    /// stars, star 2 shows at 0.5 s, star 3 at 1.0 s, and the final branch runs at 1.5 s; with 1
    /// star the final branch runs at 0.5 s.
    /// </summary>
    IEnumerator WaitSuccessPopupStarActive()
    {
        yield return new WaitForSeconds(0.5f);

        if (!_successPopupStar_2.activeSelf && _successStarCount >= 2)
        {
            _successPopupStar_2.SetActive(true);
            SoundMgr.Instance.PlayFX(1, 1f);

            StartCoroutine(WaitSuccessPopupStarActive());
        }
        else if (_successPopupStar_2.activeSelf && !_successPopupStar_3.activeSelf && _successStarCount == 3)
        {
            _successPopupStar_3.SetActive(true);
            SoundMgr.Instance.PlayFX(1, 1f);

            StartCoroutine(WaitSuccessPopupStarActive());
        }
        else
        {
            // The final branch starts the level-progress tween with its sound; without the panel
            // it marks the clear effect done, which unblocks Next. A replay does neither.
            if (DataMgr.Instance._replayDataMgr.NowReplaying() == false)
            {
                if (_playerLevelInfo.activeSelf)
                {
                    _playerLevelEffectInfo._isChanging = true;
                    SoundMgr.Instance.PlayFX(8, 1f);
                }
                else
                {
                    _clearEffectDone = true;

                    MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.ModeGrade, 1, DataMgr.Instance.GetStoryRank(-1));
                }
            }
        }
    }

    /// <summary>
    /// Moves the level cursor and bar along the track. When the tween ends it stops the sound,
    /// shows the skill-open effect if the current level opens a skill, and marks the clear effect
    /// done.
    /// </summary>
    private void UpdateSkillOpenStateAnimation()
    {
        if (_playerLevelEffectInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _playerLevelEffectInfo, Time.deltaTime);
            _playerIconCursirRT.anchoredPosition3D = new Vector3(_playerIconCursirFirstX + _playerLevelEffectInfo._currentV, _playerIconCursirRT.anchoredPosition3D.y, _playerIconCursirRT.anchoredPosition3D.z);
            _playerExpBarImage.fillAmount = _playerLevelEffectInfo._currentV / _playerIconRunLength;



            if (!_playerLevelEffectInfo._isChanging)
            {
                SoundMgr.Instance.StopFX(8);

                // The skill check here uses the current level, while SetSkillOpenStateInfo looked
                // up the segment's open level; the effect therefore plays only when this exact
                // level opens a skill.
                int newOpenSkill = DataMgr.Instance.GetOpenSkillInClearLevel(InGameMgr.instance.GetCurrentLevel());

                if (newOpenSkill != (int)InGameMgr.SkillType.EndIdx)
                {
                    _playerLevelUpEffect.SetActive(true);
                    SoundMgr.Instance.PlayFX(3, 1f);

                    int skillCurLevel = DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)newOpenSkill);

                    _skillIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(newOpenSkill, skillCurLevel);
                    _skillIconBGImg.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(newOpenSkill);
                    _skillOpenCanvas.SetActive(true);
                    _skillOpenEffect.SetActive(true);
                }

                _clearEffectDone = true;
            }
        }
    }

    /// <summary>
    /// Steps an experience tween and keeps the bar in line with the level it is in, switching to
    /// the next level's total once the old total is passed.
    /// </summary>
    private void UpdatePlayerLevelAnimation()
    {
        if (_playerLevelEffectInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _playerLevelEffectInfo, Time.deltaTime);

            InGameMgr.PlayerLevelUpInfo curInfo = InGameMgr.instance.GetLevelUpInfo();

            float beforeTotalExp = DataMgr.Instance.GetLevelUpExpWithLevel(curInfo.beforeLevel);

            // With an old total of 100, a current value of 130 and a next total of 150, the bar
            // shows (130 - 100) / 150 = 0.2.
            if (_playerLevelEffectInfo._currentV < beforeTotalExp)
            {
                _playerExpBarImage.fillAmount = _playerLevelEffectInfo._currentV / beforeTotalExp;
            }
            else
            {
                float newTotalExp = DataMgr.Instance.GetLevelUpExpWithLevel(curInfo.beforeLevel + 1);

                _playerExpBarImage.fillAmount = (_playerLevelEffectInfo._currentV - beforeTotalExp) / newTotalExp;
            }

            // When the tween ends, a newly opened skill is shown with its level-0 icon, and the
            // clear effect is marked done.
            if (!_playerLevelEffectInfo._isChanging)
            {
                int newOpenSkill = InGameMgr.instance.GetLevelUpInfo().newOpenSkill;

                if (newOpenSkill != (int)InGameMgr.SkillType.EndIdx)
                {
                    _skillIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(newOpenSkill, 0);
                    _skillIconBGImg.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(newOpenSkill);
                    _skillOpenCanvas.SetActive(true);
                    _skillOpenEffect.SetActive(true);
                }

                _clearEffectDone = true;
            }
        }
    }

    /// <summary>
    /// DetailedAngle is active only while the button is held: touch down turns it on and hides the
    /// gauge, touch up reverses both.
    /// </summary>
    public void TouchDownDetailedAngleButton()
    {
        InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.DetailedAngle, true);        
        _skillDetailedAngleGauge.SetActive(false);
    }

    public void TouchUpDetailedAngleButton()
    {
        InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.DetailedAngle, false);        
        _skillDetailedAngleGauge.SetActive(true);
    }

    public void TouchExitDetailedAngleButton()
    {

    }

    public void TouchEnterDetailedAngleButton()
    {

    }

    /// <summary>
    /// Called by InGameMgr when a skill toggles; it keeps gauges hidden while active and refreshes
    /// the BentShot images.
    /// </summary>
    public void NoticeSkillActive(InGameMgr.SkillType type, bool active)
    {
        switch(type)
        {
            case InGameMgr.SkillType.DetailedAngle:
                _skillDetailedAngleGauge.SetActive(!active);
                break;
            case InGameMgr.SkillType.Penetrate:
                _skillPenetrateGauge.SetActive(!active);
                break;
            case InGameMgr.SkillType.Concentrate:
                break;
            case InGameMgr.SkillType.MultiShot:
                _skillMultiShotGauge.SetActive(!active);
                break;
            case InGameMgr.SkillType.BentShot:
                SyncBentShotButtonImg();
                break;
        }
    }

    /// <summary>
    /// A tap toggles Penetrate and its gauge together; taps are ignored during replay.
    /// </summary>
    public void OnClickPenetrate()
    {
        if (DataMgr.Instance._replayDataMgr.NowReplaying())
        {
            return;
        }

        if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.Penetrate))
        {
            InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.Penetrate, false);
            _skillPenetrateGauge.SetActive(true);
        }
        else
        {
            InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.Penetrate, true);
            _skillPenetrateGauge.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles Concentrate; its gauge is refreshed every frame in Update, so there is no gauge to
    /// change here.
    /// </summary>
    public void OnClickConcentrate()
    {
        if (DataMgr.Instance._replayDataMgr.NowReplaying())
        {
            return;
        }

        InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.Concentrate, !InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.Concentrate));
    }

    public void OnClickMultiShot()
    {
        if (DataMgr.Instance._replayDataMgr.NowReplaying())
        {
            return;
        }

        if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.MultiShot))
        {
            InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.MultiShot, false);
            _skillMultiShotGauge.SetActive(true);
        }
        else
        {
            InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.MultiShot, true);
            _skillMultiShotGauge.SetActive(false);
        }
    }

    /// <summary>
    /// Off shows the shadow and the left image; Left shows only the left image; Right shows only
    /// the right image.
    /// </summary>
    public void SyncBentShotButtonImg()
    {
        switch (InGameMgr.instance.GetBentShotActiveState())
        {
            case InGameMgr.BentShotActiveState.Off:
                _skillBentShotShadow.SetActive(true);
                _skillBentShotLeft.SetActive(true);
                _skillBentShotRight.SetActive(false);
                break;
            case InGameMgr.BentShotActiveState.Left:
                _skillBentShotShadow.SetActive(false);
                _skillBentShotLeft.SetActive(true);
                _skillBentShotRight.SetActive(false);
                break;
            case InGameMgr.BentShotActiveState.Right:
                _skillBentShotShadow.SetActive(false);
                _skillBentShotLeft.SetActive(false);
                _skillBentShotRight.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Moves BentShot to its next state in InGameMgr and redraws the button; ignored during replay.
    /// </summary>
    public void OnClickBentShot()
    {
        if (DataMgr.Instance._replayDataMgr.NowReplaying())
        {
            return;
        }

        InGameMgr.instance.ChangeBentShotActiveState();
        SyncBentShotButtonImg();
    }

    public void OnClickMenuButton()
    {
        SetActivePopup(InGamePopupType.Menu, true);
    }

    /// <summary>
    /// On the Success popup, when the current level equals a game setting value and the review has
    /// not been shown yet, it flags a review and returns true, which skips the interstitial check
    /// in the button handlers.
    /// </summary>
    private bool CheckReviewPopup()
    {        
        if (_popupType == InGamePopupType.Success && DataMgr.Instance.GetGameSettingData(7) == InGameMgr.instance.GetCurrentLevel() && DataMgr.Instance.GetShowReviewPopup() == false)
        {
            InGameMgr.instance.SetWaitingReviewPopup(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called when an interstitial closes: it resumes play and music, removes itself, resets the
    /// play count, and replays the button that started the ad.
    /// </summary>
    public void NoticeInterstitialClose()
    {
        InGameMgr.instance.SetPause(false);

        InGameMgr.instance.PlayBGM();
        PluginMgr.Instance.DeleteNoticeAdClose(NoticeInterstitialClose);
        DataMgr.Instance.InitInGamePlayCount();

        switch (_afterInterstitialPopupButtonType)
        {
            case ExitInGameType.None:
                break;
            case ExitInGameType.ExitMenu:
                OnClickEXITButton();
                break;
            case ExitInGameType.Restart:
                OnClickRestartButton();
                break;
            case ExitInGameType.Next:
                OnClickNextButton();
                break;
        }
    }

    /// <summary>
    /// Shows an interstitial when the play count reaches a setting value, an ad is ready, no
    /// continue was used and the last cleared level is above another setting value. A true result
    /// means the caller must return and let NoticeInterstitialClose finish.
    /// </summary>
    private bool CheckFullScreenAds()
    {
        if (DataMgr.Instance.GetInGamePlayCount() >= DataMgr.Instance.GetGameSettingData(12)
            && PluginMgr.Instance.InterstiltialReady() 
            && InGameMgr.instance.IsUsedContinue() == false
            && DataMgr.Instance.GetLastClearLevel() > DataMgr.Instance.GetGameSettingData(13))
        {
            // As with the rewarded ad, the close callback is added first and removed if the show
            // call fails.
            PluginMgr.Instance.AddNoticeAdClose(NoticeInterstitialClose);
            bool isShow = PluginMgr.Instance.AdMobShowInterstitial();
            if (isShow)
            {
                InGameMgr.instance.SetPause(true);
                SoundMgr.Instance.StopBGM();
                SoundMgr.Instance.StopFX();
            }
            else
            {
                PluginMgr.Instance.DeleteNoticeAdClose(NoticeInterstitialClose);
            }
            return isShow;
        }
        return false;
    }

    /// <summary>
    /// Restarts the level, but first may hand off to a review or an interstitial. Fail and Success
    /// popups close after the 0.15-second delay; the menu and other popups are left as they are.
    /// </summary>
    public void OnClickRestartButton()
    {
        if (_waitButtonAnimation == false)
        {
            if (CheckReviewPopup() == false)
            {
                if(CheckFullScreenAds())
                {
                    _afterInterstitialPopupButtonType = ExitInGameType.Restart;
                    return;
                }
            }

            switch (_popupType)
            {
                case InGamePopupType.Menu:
                    break;
                case InGamePopupType.Fail_Dead:
                case InGamePopupType.Fail_Arrow:
                case InGamePopupType.Success:
                    StartCoroutine(WaitOffCurrentPopup());
                    break;
            }

            // Play is unpaused before InGameMgr restarts, because the menu popup paused it.
            InGameMgr.instance.SetPause(false);
            InGameMgr.instance.OnClickRestartButton();
        }
    }

    /// <summary>
    /// Works like OnClickRestartButton but leaves the level through InGameMgr's exit.
    /// </summary>
    public void OnClickEXITButton()
    {
        if (_waitButtonAnimation == false)
        {
            if (CheckReviewPopup() == false)
            {
                if (CheckFullScreenAds())
                {
                    _afterInterstitialPopupButtonType = ExitInGameType.ExitMenu;
                    return;
                }
            }

            switch (_popupType)
            {
                case InGamePopupType.Menu:
                    break;
                case InGamePopupType.Fail_Dead:
                case InGamePopupType.Fail_Arrow:
                case InGamePopupType.Success:
                    StartCoroutine(WaitOffCurrentPopup());
                    break;
            }

            InGameMgr.instance.SetPause(false);
            InGameMgr.instance.OnClickExitButton();
        }
    }

    /// <summary>
    /// Blocks further taps, closes the option sub-popup if it is open, and closes the menu after
    /// 0.15 seconds; the menu tween's end unpauses the game.
    /// </summary>
    public void OnClickResumeButton()
    {
        if (_waitButtonAnimation == false)
        {
            _waitButtonAnimation = true;
            SetActiveOptionSubPopup(false);
            StartCoroutine(WaitResumeButtonAnimation());
        }
    }

    IEnumerator WaitResumeButtonAnimation()
    {
        yield return new WaitForSeconds(0.15f);

        SetActivePopup(InGamePopupType.Menu, false);
    }

    /// <summary>
    /// Goes on to the next level. On the Success popup it waits for the clear effect to finish, may
    /// hand off to a review or an interstitial, then closes the popup after the delay.
    /// </summary>
    public void OnClickNextButton()
    {
        if (_waitButtonAnimation == false)
        {
            if (_popupType == InGamePopupType.Success && _clearEffectDone == false)
            {
                return;
            }

            if (CheckReviewPopup() == false)
            {
                if (CheckFullScreenAds())
                {
                    _afterInterstitialPopupButtonType = ExitInGameType.Next;
                    return;
                }
            }

            _waitButtonAnimation = true;
            StartCoroutine(WaitOffCurrentPopup());
            InGameMgr.instance.OnClickNextButton();
        }
    }

    /// <summary>
    /// Saves options, applies the stored joystick scale to the in-game joystick, and closes the
    /// sub-popup.
    /// </summary>
    public void OnClickOptionSubpopupExit()
    {
        DataMgr.Instance.SaveOption();
        _arrowJoystickCtrl.SyncScale();
        SetActiveOptionSubPopup(false);
    }
    
    public void OnClickOptionButton()
    {
        if (_waitButtonAnimation == false)
        {
            SetActiveOptionSubPopup(true);
        }
    }

    /// <summary>
    /// The flag returned by SwitchBGMFlag decides the action: false stops the music, true restarts
    /// it through InGameMgr. The icons are then synced and options saved.
    /// </summary>
    public void OnClickBGMButton()
    {
        if (_waitButtonAnimation == false)
        {
            if (DataMgr.Instance.SwitchBGMFlag() == false)
            {
                SoundMgr.Instance.StopBGM();
            }
            else
            {
                InGameMgr.instance.PlayBGM();
            }
            SyncBGMFlag();
            DataMgr.Instance.SaveOption();
        }
    }

    /// <summary>
    /// Turning effects off stops any sound effects now playing; turning them on plays nothing.
    /// </summary>
    public void OnClickFXButton()
    {
        if (_waitButtonAnimation == false)
        {
            if (DataMgr.Instance.SwitchFXFlag() == false)
            {
                SoundMgr.Instance.StopFX();
            }
            SyncFXFlag();
            DataMgr.Instance.SaveOption();
        }
    }

    /// <summary>
    /// Switches the shadow flag and applies it to InGameMgr and, in Defence, to DefenceMgr as well,
    /// before saving.
    /// </summary>
    public void OnClickShadowButton()
    {
        if (_waitButtonAnimation == false)
        {
            DataMgr.Instance.SwitchShadowFlag();
            InGameMgr.instance.SetShadowOption();
            if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
            {
                DefenceMgr.instance.SetShadowOption();
            }

            SyncShadowFlag();
            DataMgr.Instance.SaveOption();
        }
    }

    public void OnClickLikeNoButton()
    {
        _reviewPopupCtrl.SetActiveFeedbackPopup(true);
    }

    public void OnClickLikeYesButton()
    {
        _reviewPopupCtrl.SetActiveRatingPopup(true);
    }

    public void OnClickFeedBackYesButton()
    {
        _reviewPopupCtrl.GoSendFeedback();
    }

    /// <summary>
    /// When GoRateGame returns false the review closes at once; otherwise it stays open until
    /// OnApplicationPause sees the app resume with the review complete.
    /// </summary>
    public void OnClickRatingYesButton()
    {
        if (_reviewPopupCtrl.GoRateGame() == false)
        {
            OnClickReviewPopupEnd();
        }
    }

    public void OnClickReviewPopupEnd()
    {
        SetActivePopup(InGamePopupType.Review, false);
    }

    /// <summary>
    /// Uses a continue in Defence or Story mode, setting _selectContinue so the popup's close shows
    /// the ads-info text; other modes do nothing. Both branches wait for the clear effect on the
    /// Success popup and for any running transition.
    /// </summary>
    public void OnClickRewardAdsbutton()
    {
        switch (InGameMgr.instance._eInGameMode)
        {
            case InGameMgr.InGameMode.Defence:
                if (_waitButtonAnimation == false)
                {
                    if (_popupType == InGamePopupType.Success && _clearEffectDone == false)
                    {
                        return;
                    }

                    _selectContinue = true;
                    _waitButtonAnimation = true;
                    StartCoroutine(WaitOffCurrentPopup());
                    DefenceMgr.instance.StartDefenceContinue();
                }
                break;
            case InGameMgr.InGameMode.Story:
                if (_waitButtonAnimation == false)
                {
                    if (_popupType == InGamePopupType.Success && _clearEffectDone == false)
                    {
                        return;
                    }

                    _selectContinue = true;
                    _waitButtonAnimation = true;
                    StartCoroutine(WaitOffCurrentPopup());
                    InGameMgr.instance.UseContinue();
                }
                break;
        }
    }

    /// <summary>
    /// Cancels the continue offer: clears the choice and closes the current popup after the delay,
    /// which leads to the ModeEnd result through NoticeContinuePopupAniEnd.
    /// </summary>
    public void OnClickContinueCancel()
    {
        if (_waitButtonAnimation == false)
        {
            if (_popupType == InGamePopupType.Success && _clearEffectDone == false)
            {
                return;
            }


            _selectContinue = false;
            _waitButtonAnimation = true;
            StartCoroutine(WaitOffCurrentPopup());
        }
    }
    /// <summary>
    /// Going to the background opens the menu if no popup is open and the game is not paused,
    /// unless a tutorial is waiting for OK. Coming back closes the review popup once its controller
    /// reports it complete.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Debug.Log("[LA] OnApplicationPause  TRUE!!!!!!!!!!!!!!");
            if (TutorialMgr.Instance.WaitOkButton())
            {
                return;
            }
            else
            {
                if (_popupType == InGamePopupType.None &&
                    !InGameMgr.instance.GetPause())
                {
                    OnClickMenuButton();
                }
            }
        }
        else
        {
            Debug.Log("[LA] OnApplicationPause  FALSE!!!!!!!!!!!!!!");
            if (_popupType == InGamePopupType.Review && _reviewPopupCtrl.GetReviewPopupComplete())
            {
                SetActivePopup(_popupType, false);
            }
        }
    }
}
