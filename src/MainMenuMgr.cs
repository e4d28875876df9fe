/*
 * Drives the main menu scene: it lays out the UI, plays the slide and scale animations of the menu
 * panels, and starts scene changes into the game, defence, target, cartoon or reloaded menu scenes
 * behind a black fade. Buttons call the public OnClick methods, which open popups, toggle the skin
 * shop or start store purchases. Update then moves the popup, dims the background, slides the
 * leaderboard buttons and counts down the store timeout each frame. Awake must run before Start,
 * because Start and every handler rely on the components Awake caches. Purchase and restore
 * results come back through OpenPurchaseResult and OpenRestoreResultPopup and are shown in a small
 * sub popup over a second dim panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

//이 클래스에서 게임시작,인게임,인게임에서,메인메뉴로 등으로 넘어가게됨
//그에 따라 광고도 넣음



public class MainMenuMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts can reach the live menu only after this object has woken.
    /// </summary>
    public static MainMenuMgr instance = null;

    public delegate void TestNotice(int test);
    public TestNotice _TestNotice;

    private System.Text.StringBuilder _uiTextBuilder = new System.Text.StringBuilder();

    /// <summary>
    /// Chooses which popup object OpenPopup slides in; only one popup is shown at a time, tracked
    /// by _currentPopupType.
    /// </summary>
    public enum PopupType
    {
        None,
        MainMenu,
        SkillPage,
        DefenceMode,
        TargetRangeMode,
        ReplayList,
        Exit,
        GoogleIndieFestival,
        GoogleIndieFestival_Limit,
		DefenceRankList,
		StoryRankList,
	}

    /// <summary>
    /// Life cycle of the sliding popup: Disable (hidden), Open (sliding in), Idle (fully shown),
    /// Close (sliding out); UpdatePopupMoving moves Open to Idle and Close to Disable when the
    /// tween ends.
    /// </summary>
    public enum PopupState
    {
        Disable,
        Open,
        Idle,
        Close
    }

    /// <summary>
    /// Kinds of small message shown over the popup layer; Connecting is the waiting circle shown
    /// while a store request is pending, and the others share one text popup.
    /// </summary>
    public enum SubPopupType
    {
        None,
        PurchaseResultSuccess,
        PurchaseResultFailed,
        RestorePurchaseSuccess,
        RestorePurchaseFailed,
        Connecting,
    }

    /// <summary>
    /// Remembered so CloseSubPopup and NoticeSubPopupScale know which sub popup object to scale
    /// down or hide.
    /// </summary>
    private SubPopupType _currentSubpopup = SubPopupType.None;

    /// <summary>
    /// Seconds a popup takes to slide in or out; used for both directions.
    /// </summary>
    private const float _popupMoveTime = 0.5f;

    /// <summary>
    /// Set by GoInGame and consumed by the next Update, which starts the fade and the scene load.
    /// </summary>
    private bool _goIngame = false;
    /// <summary>
    /// Stays true once the in-game load has started, so GoInGame ignores further requests while the
    /// fade runs.
    /// </summary>
    private bool _nowGoingInGame = false;

    public bool _nowPopup = false;

    /// <summary>
    /// None means no popup is logically open; it is reset to None as soon as closing starts, even
    /// though the object is still sliding out.
    /// </summary>
    PopupType _currentPopupType = PopupType.None;
    PopupState _popupState = PopupState.Disable;
    GameObject _currentPopupObject = null;

    //테스트용
    public GameObject _testText = null;
    //GoogleIndie
    public GameObject _googleFestivalButton = null;
    /// <summary>
    /// Popup objects chosen by the two festival popup types in OpenPopup.
    /// </summary>
    public GameObject _googleFestivalPopup = null;
    public GameObject _googleFestivalPopup_Limit = null;

    public GameObject _lightObject = null; //스폰시 카메라가 볼 라이트 처리를 위한 것

    Light _lightCtrl = null;

    public GameObject _mainCanvas = null;

    public Camera _uiCamera = null;

    public Camera _mainCamera = null;
    CameraMgr _mainCameraMgr = null;

    //인앱 상품 구매 유도 버튼
    public GameObject _noAdsButton = null;

    //인게임 스킬창의 인게임 정보 텍스트
    public GameObject _gamePlayInfoCtrlObject = null;

    //스킬 창 열림에 따라 좌우로 튕겨지는 UI
    public GameObject _gamePlayInfo = null;
    public GameObject _skillButton = null;
    public GameObject _replayButton = null;
    public GameObject _gameCenterButton = null;
    public GameObject _catoonButton = null;
    /// <summary>
    /// Animators of the main menu pieces that slide off screen (position 1) when the skin shop
    /// opens and back (position 0) when it closes.
    /// </summary>
    UIMovingCtrl _gamePlayInfoMoving = null;
    UIMovingCtrl _skillButtonMoving = null;
    UIMovingCtrl _replayButtonMoving = null;
    UIMovingCtrl _gameCenterButtonMoving = null;
    UIMovingCtrl _catoonButtonMoving = null;

    //스킨 상점
    public struct SkinShopInfo
    {
        public bool isOpen;
        public SInt currentSkinIdx;
    }; //스킨상점 열림 상태

    SkinShopInfo _skinShopInfo;
    public GameObject _skinShop = null;
    public GameObject _skinShopTitle = null;
    public GameObject _skinShopTitleText = null;
    public GameObject _skinShopBuySelect = null;
    public GameObject _skinBuyButton = null;
    public GameObject _skinBuyText = null;
    public GameObject _skinBuyEventPopup = null;
    public GameObject _skinBuyEventText = null;
    public GameObject _skinSelectButton = null;
    public GameObject _skinSelectText = null;
    public GameObject _skinSelectedText = null;
    public GameObject _skinShopLeft = null;
    public GameObject _skinShopRight = null;

    Text _skinShopTitleTextCtrl = null;
    Text _skinShopBuyTextCtrl = null;
    Text _skinBuyEventTextCtrl = null;

    UIMovingCtrl _skinShopTitleMoving = null;
    UIMovingCtrl _skinShopBuySelectMoving = null;
    UIMovingCtrl _skinShopLeftMoving = null;
    UIMovingCtrl _skinShopRightMoving = null;
    UIMovingCtrl _skinShopEventPopupMoving = null;

    public GameObject _mainMenuHero = null;

    /// <summary>
    /// Rotating list of hero models used as the skin carousel; it reports the index it stops on
    /// through NoticeSkinListMovingEnd.
    /// </summary>
    PCListCtrl _skinPCListCtrl = null;

    //스킬 버튼 화살표 님버
    public GameObject _newSelectSkillArrow;

    //디펜스모드 버튼
    public GameObject _defenceModeInfo = null;
    UIMovingCtrl _defnecModeInfoMovingCtrl = null;
    public GameObject _defenceModeScore = null;
    MyNumber _defenceModeScoreNumberMgr = null;
    public GameObject _defenceModeLock = null;
    public GameObject _defenceModeLockPopup = null;
    UIMovingCtrl _defenceModeLockPopupCtrl = null;
    public GameObject _defenceModeOpenNumber = null;
    MyNumber _defenceModeOpenNumberMgr = null;
    public GameObject _defenceMedal = null;
    ModeMedalCtrl _defenceMedalCtrl = null;

    //스토리모드 버튼
    public GameObject _storyModeInfo = null;
    UIMovingCtrl _storyModeInfoMovingCtrl = null;
    public GameObject _storyModeStarNumber = null;
    MyNumber _storyModeStarNumberMgr = null;
    public GameObject _storyModeTotalScore = null;
    MyNumber _storyModeTotalScoreNumberMgr = null;
    public GameObject _storyMedal = null;
    ModeMedalCtrl _storyMedalCtrl = null;

    //스토리모드 레벨리스트 버튼
    public GameObject _storyLevelList = null;
    UIMovingCtrl _storyLevelListMovingCtrl = null;

    //팝업창들 => 여러가지 팝업을 불러와서 그것을 dimd팝업+컨텐츠로 보여줌, 기본창도 이 클래스에서 관리
    public GameObject _popupPanel = null; //화면을 덮는 dim처리
    Image _popupPanelImage = null;
    /// <summary>
    /// Alpha from the scene setup; the dim fade scales this value, so the panel never gets darker
    /// than set in the editor.
    /// </summary>
    Color _popupPanelImageFirstColor;
    RectTransform _popupPanelRT;
    public GameObject _popupMoveObject = null; //메뉴창이나 스킬창 등 각종 창 오브젝트들
    RectTransform _popupMoveObjectRT = null;
    /// <summary>
    /// Tween state for the popup's vertical position; _startV keeps the hidden y so closing can
    /// return to it.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _popupMoveInfo;
    /// <summary>
    /// Resting position of the popup container captured in Awake; popups slide from above the panel
    /// down to this y.
    /// </summary>
    Vector3 _popupMoveObjectFirstPosition = Vector3.zero;
    public GameObject _menuPopup = null;
    public GameObject _skillPopup = null;
    SkillPageCtrl _skillPageCtrl = null;
    public GameObject _defencePopup = null;
    public GameObject _targetRangePopup = null;
    public GameObject _replayListPopup = null;
    public GameObject _ExitPopup = null;
    public GameObject _defenceRankListPopup = null;
    public GameObject _storyRankListPopup = null;

    //상점+문구 팝업
    public GameObject _subPopupPanel = null;
    public GameObject _purchaseResutlPopup = null;
    UIMovingCtrl _purchaseResultPopupMovingCtrl = null;
    public GameObject _purchaseResultPopupText = null;
    Text _purchaseResultPopupTextCtrl = null;

    public GameObject _storyModeRankInfoText = null;
    UIMovingCtrl _storyModeRankInfoTextMovingCtrl = null;

    //상점 연결 체크중... UI
    public GameObject _connectingCircle = null;
    UIMovingCtrl _connectingCircleMovingCtrl = null;

    /// <summary>
    /// Seconds left before a pending store request is treated as timed out; a value of zero or
    /// below means no countdown is running.
    /// </summary>
    float _connectWatingTime = 0f;
    /// <summary>
    /// Set when the connecting timeout fires and a restore request is sent, and cleared when a
    /// result popup opens or a new Connecting popup starts.
    /// </summary>
    bool _isWatingRestore = false;

    //bgm
    public GameObject _bgmOnImage = null;
    public GameObject _bgmOffImage = null;
    //fx
    public GameObject _fxOnImage = null;
    public GameObject _fxOffImage = null;

    //그림자 설정
    public GameObject _shadowOnImage = null;
    public GameObject _shadowOffImage = null;

    //피색상 변경
    public GameObject _bloodRedImage = null;
    public GameObject _bloodBlackImage = null;

    //조이스틱 크기 변경
    public GameObject _joystickImage = null;

    public GameObject _joystickSensitivityObject = null;
    Slider _joystickSensitivitySlider = null;
    public GameObject _joystickSensitivityNumber = null;
    MyNumber _joystickSensitivityNumberCtrl = null;

    public GameObject _joystickSizeSliderObjet = null;
    Slider _joystickSizeSlider = null;
    //초기화
    public GameObject _resetDataButton = null;

    //다국어 설정
    public GameObject _selectLanguageButton = null;
    SelectLanguageButtonCtrl _selectLanguageButtonCtrl = null;

    public GameObject _gameVersion = null;
    Text _gameVersionText = null;

    //업적 구매 복구 버튼
    public GameObject _restorePurchasesText = null;
    
    MutilLangText _restorePurchasesMultiLang = null;
    //데이터 복구 버튼
    public GameObject _restoreDataText = null;
    
    MutilLangText _restoreDataMultiLang = null;

    //개발자 정보 열기 버튼
    public GameObject _creditPanel = null;
    UIMovingCtrl _creditPanelCtrl = null;
    //게임센터 관련 버튼
    public GameObject _iosGameCenterIMG = null;
    public GameObject _gpgsGameCenterIMG = null;
    public GameObject _leaderBoardButton = null;
    public GameObject _achievementButton = null;

    RectTransform _leaderBoardRT = null;
    RectTransform _achievementRT = null;

    /// <summary>
    /// Resting x of the leaderboard and achievement buttons, captured in Start; they slide between
    /// x = 0 and these values.
    /// </summary>
    float _leaderBoardFirstX = 0f;
    float _achievemnetFirstX = 0f;

    MyUtil.ChangeValueWithTimeRatioInfo _leaderBoardButtonAniInfo;
    MyUtil.ChangeValueWithTimeRatioInfo _achievementButtonAniInfo;

    //3d pc
    public GameObject _pcObject = null;
    MainMenuPCCtrl _pcCtrl = null;

    //왼쪽 하단 메뉴버튼
    public GameObject _menuButton = null;

    //fps 표시
    public GameObject _fpsObject = null;

    /// <summary>
    /// Index of the store item being bought, or -1 when no purchase is in flight;
    /// OpenPurchaseResult falls back to it when a product id cannot be mapped.
    /// </summary>
    private SInt _currentBuyingItemIdx;

    /// <summary>
    /// Caches the components every other method uses, so any missing scene reference stops setup
    /// here with a null reference.
    /// </summary>
    void Awake()
    {
        instance = this;

        // The remove-ads button is shown only while the no-ads purchase has not been made.
        if (DataMgr.Instance.NoAds())
            _noAdsButton.SetActive(false);
        else
            _noAdsButton.SetActive(true);

        // Compares the screen's height-to-width ratio with the canvas reference ratio to pick how
        // the canvas scales.
        CanvasScaler canvasScaler = _mainCanvas.GetComponent<CanvasScaler>();
        float referencePer = canvasScaler.referenceResolution.y / canvasScaler.referenceResolution.x;

        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        float currentPer = screenHeight / screenWidth;

        // A screen taller than the reference matches mostly on width (0.25), a wider one matches
        // fully on height (1); an equal ratio keeps the editor value. For example, with a
        // reference ratio of 0.5625 a 2340x1080 screen gives 0.46, so it matches on height.
        if (currentPer > referencePer)
            canvasScaler.matchWidthOrHeight = 0.25f;
        else if (currentPer < referencePer)
            canvasScaler.matchWidthOrHeight = 1f;

        //managing main menu ctrl (move) 
        _gamePlayInfoMoving = _gamePlayInfo.GetComponent<UIMovingCtrl>();
        _skillButtonMoving = _skillButton.GetComponent<UIMovingCtrl>();
        _replayButtonMoving = _replayButton.GetComponent<UIMovingCtrl>();
        _gameCenterButtonMoving = _gameCenterButton.GetComponent<UIMovingCtrl>();
        _catoonButtonMoving = _catoonButton.GetComponent<UIMovingCtrl>();
        //end

        //skin shop
        //closed
        _skinShopInfo.isOpen = false;
        //set skin shop controller   
        _skinShop.SetActive(false);
        _skinShopTitleTextCtrl = _skinShopTitleText.GetComponent<Text>();
        _skinShopBuyTextCtrl = _skinBuyText.GetComponent<Text>();
        _skinBuyEventTextCtrl = _skinBuyEventText.GetComponent<Text>();
        _skinShopTitleMoving = _skinShopTitle.GetComponent<UIMovingCtrl>();
        _skinShopBuySelectMoving = _skinShopBuySelect.GetComponent<UIMovingCtrl>();
        _skinShopLeftMoving = _skinShopLeft.GetComponent<UIMovingCtrl>();
        _skinShopRightMoving = _skinShopRight.GetComponent<UIMovingCtrl>();
        _skinShopEventPopupMoving = _skinBuyEventPopup.GetComponent<UIMovingCtrl>();
        // The event badge hides itself when its scale-down ends; see
        // NoticeSkinBuyEventPopupScaleEnd.
        _skinShopEventPopupMoving.AddNoticeScaleEnd(NoticeSkinBuyEventPopupScaleEnd);

        //skin pc list controller
        _skinPCListCtrl = _mainMenuHero.GetComponent<PCListCtrl>();
        // When the carousel stops, the shop index is set to the skin it landed on.
        _skinPCListCtrl.AddNoticeRotationEnd(NoticeSkinListMovingEnd);
        //end

        //mode select 
        _defnecModeInfoMovingCtrl = _defenceModeInfo.GetComponent<UIMovingCtrl>();
        _storyModeInfoMovingCtrl = _storyModeInfo.GetComponent<UIMovingCtrl>();

        _defenceModeScoreNumberMgr = _defenceModeScore.GetComponent<MyNumber>();
        _defenceModeOpenNumberMgr = _defenceModeOpenNumber.GetComponent<MyNumber>();

        _defenceModeLockPopupCtrl = _defenceModeLockPopup.GetComponent<UIMovingCtrl>();
        _defenceMedalCtrl = _defenceMedal.GetComponent<ModeMedalCtrl>();

        _storyModeStarNumberMgr = _storyModeStarNumber.GetComponent<MyNumber>();
        _storyModeTotalScoreNumberMgr = _storyModeTotalScore.GetComponent<MyNumber>();
        _storyMedalCtrl = _storyMedal.GetComponent<ModeMedalCtrl>();

        _storyLevelListMovingCtrl = _storyLevelList.GetComponent<UIMovingCtrl>();

        _storyModeRankInfoTextMovingCtrl = _storyModeRankInfoText.GetComponent<UIMovingCtrl>();
        //end
        
        //popup controll
        //initalize variables       
        _popupPanelRT = _popupPanel.GetComponent<RectTransform>();
        _popupPanelImage = _popupPanel.GetComponent<Image>();
        _popupPanelImageFirstColor = _popupPanelImage.color;
        _popupMoveObjectRT = _popupMoveObject.GetComponent<RectTransform>();
        _popupMoveObjectFirstPosition = _popupMoveObjectRT.anchoredPosition3D;

        //skill page controller
        _skillPageCtrl = _skillPopup.GetComponent<SkillPageCtrl>();

        //replay list controller
        ButtonScrollAreaMgr btnWrapperScroll = _replayListPopup.GetComponent<ButtonScrollAreaMgr>();
        // Two replay buttons per level, levels 0 to the maximum; for example a maximum level of 29
        // gives 60 buttons.
        btnWrapperScroll.SetButtonTotalCount((DataMgr.Instance.GetMaxLevel() + 1) * 2);
        // Hides the dim panel and the popups before the first frame so the menu starts with no
        // popup open.
        InitPopupState();
        
        //end

        //sub popup    
        _currentSubpopup = SubPopupType.None;
        _subPopupPanel.SetActive(false);

        _purchaseResultPopupMovingCtrl = _purchaseResutlPopup.GetComponent<UIMovingCtrl>();
        // Both sub popup animators report scale end to the same handler, which uses
        // _currentSubpopup to tell them apart.
        _purchaseResultPopupMovingCtrl.AddNoticeScaleEnd(NoticeSubPopupScale);
        _purchaseResultPopupTextCtrl = _purchaseResultPopupText.GetComponent<Text>();

        _connectingCircleMovingCtrl = _connectingCircle.GetComponent<UIMovingCtrl>();
        _connectingCircleMovingCtrl.AddNoticeScaleEnd(NoticeSubPopupScale);
        //end

        _leaderBoardRT = _leaderBoardButton.GetComponent<RectTransform>();
        _achievementRT = _achievementButton.GetComponent<RectTransform>();

        _gameVersionText = _gameVersion.GetComponent<Text>();
        _gameVersionText.text = GameVersion._sVersion;

        //controller access
        _selectLanguageButtonCtrl = _selectLanguageButton.GetComponent<SelectLanguageButtonCtrl>();

        _joystickSensitivitySlider = _joystickSensitivityObject.GetComponent<Slider>();
        _joystickSensitivityNumberCtrl = _joystickSensitivityNumber.GetComponent<MyNumber>();
        _joystickSizeSlider = _joystickSizeSliderObjet.GetComponent<Slider>();

        _restorePurchasesMultiLang = _restorePurchasesText.GetComponent<MutilLangText>();
        _restoreDataMultiLang = _restoreDataText.GetComponent<MutilLangText>();

        _creditPanelCtrl = _creditPanel.GetComponent<UIMovingCtrl>();
        //end

        //3d pc
        _pcCtrl = _pcObject.GetComponent<MainMenuPCCtrl>();
        _lightCtrl = _lightObject .GetComponent<Light>();
        // The main camera manager also gets the scene light so camera work can include the light
        // used at spawn.
        _mainCameraMgr = new CameraMgr(_mainCamera, _lightCtrl);
        //end

        _currentBuyingItemIdx.SetValue(-1);

        //아이폰x의 하단 UI표시
        if(MyUtil.IsIphoneX())
        {
            RectTransform menuBtnRT = _menuButton.GetComponent<RectTransform>();
            menuBtnRT.anchoredPosition3D = new Vector3(menuBtnRT.anchoredPosition3D.x, menuBtnRT.anchoredPosition3D.y + MyUtil._iPhoneXOffsetY, menuBtnRT.anchoredPosition3D.z);
            RectTransform gamePlayInfoRT = _gamePlayInfo.GetComponent<RectTransform>();
            gamePlayInfoRT.anchoredPosition3D = new Vector3(gamePlayInfoRT.anchoredPosition3D.x, gamePlayInfoRT.anchoredPosition3D.y + MyUtil._iPhoneXOffsetY, gamePlayInfoRT.anchoredPosition3D.z);
        }

        _fpsObject.SetActive(false);

        _testText.SetActive(false);
        _googleFestivalButton.SetActive(false);
    }

    
    // Use this for initialization
    void Start()
    {
        _resetDataButton.SetActive(false);

        // Starts from a black screen and fades it out over one second to reveal the menu.
        Fader.Instance.SetColor(Color.black);
        Fader.Instance.FadeOut(1.0f);

        // The arrow on the skill button is shown while the player still has an unselected skill.
        _newSelectSkillArrow.SetActive(DataMgr.Instance.CheckNoSelectSkill());

        _defenceModeLockPopupCtrl.AddNoticeScaleEnd(NoticeDefenceModeLockPopupEnd);

        // The lock label shows the required level one higher than the stored setting; for example
        // a setting of 9 shows 10.
        _defenceModeOpenNumberMgr.SetNumber(DataMgr.Instance.GetGameSettingData(0) + 1, 0);

        // Defence mode unlocks once the last cleared level reaches the setting; the same test is
        // repeated in OnClickDefenceMode.
        if(DataMgr.Instance.GetLastClearLevel() >= DataMgr.Instance.GetGameSettingData(0))
        {
            _defenceModeLock.SetActive(false);
        }
        else
            _defenceModeLock.SetActive(true);

        _defenceModeLockPopup.SetActive(false);

        // The leaderboard buttons start hidden and are slid in on demand; their resting x values
        // must be read here, before any slide moves them.
        _leaderBoardButton.SetActive(false);
        _achievementButton.SetActive(false);

        _leaderBoardButtonAniInfo._isChanging = false;
        _achievementButtonAniInfo._isChanging = false;
        
        _leaderBoardFirstX = _leaderBoardRT.anchoredPosition3D.x;
        _achievemnetFirstX = _achievementRT.anchoredPosition3D.x;

        _iosGameCenterIMG.SetActive(false);
        _gpgsGameCenterIMG.SetActive(true);

        InitModeScoreInfo();

        SoundMgr.Instance.PlayBGM(20000);

        // Applies the saved shadow option to the light and the hero's fake shadow before the menu
        // is shown.
        SyncShadowFlag();
        // Asks the ad plugin to preload a rewarded video and an interstitial while the player is
        // still in the menu.
        PluginMgr.Instance.AdMobRequestRewardBasedVideo();
        PluginMgr.Instance.AdMobRequestInterstitial();
    }

    /// <summary>
    /// Fills the mode buttons with scores and medals, and plays a medal change effect for any mode
    /// whose rank changed since the menu last showed it.
    /// </summary>
    void InitModeScoreInfo()
    {
        _defenceModeScoreNumberMgr.SetNumber(DataMgr.Instance.GetDefenceLevelScore(0), 0);
        _storyModeStarNumberMgr.SetNumber(DataMgr.Instance.GetStageStarSum(), DataMgr.Instance.GetStageStarMax());
        _storyModeTotalScoreNumberMgr.SetNumber(DataMgr.Instance.GetTotalScore(0), 0);

        // The first medal effect starts after 1.5 s; if the defence medal animates, the story
        // medal waits until 2.0 s so the two effects do not overlap.
        float effectStartDelay = 1.5f;
        bool isChangeEffectPlay = false;

        if(DataMgr.Instance.ChangedMainMenuDefenceMedal())
        {
            // The old rank icon is shown first, and the effect then changes it to the current
            // rank.
            _defenceMedalCtrl.SetIconImg(DataMgr.Instance.GetLastViewMainMenuDefenceRank());
            _defenceMedalCtrl.PlayChangeEffect(effectStartDelay, DataMgr.Instance.GetDefenceRank(-1), true);

            effectStartDelay = effectStartDelay + 0.5f;

            isChangeEffectPlay = true;
        }
        else
        {
            _defenceMedalCtrl.SetIconImg(DataMgr.Instance.GetDefenceRank(-1));
        }

        if (DataMgr.Instance.ChangedMainMenuStoryMedal())
        {
            _storyMedalCtrl.SetIconImg(DataMgr.Instance.GetLastViewMainmenuStoryRank());
            _storyMedalCtrl.PlayChangeEffect(effectStartDelay, DataMgr.Instance.GetStoryRank(-1), true);

            isChangeEffectPlay = true;
        }
        else
        {
            _storyMedalCtrl.SetIconImg(DataMgr.Instance.GetStoryRank(-1));
        }

        // The seen rank is stored only after an effect has been played, so the same change is not
        // animated again next time.
        if (isChangeEffectPlay)
            DataMgr.Instance.RefleshModeMedalViewInfo();
    }

    /// <summary>
    /// Finds the info controller on each call rather than caching it.
    /// </summary>
    public void ResetGameInfoText()
    {
        _gamePlayInfoCtrlObject.GetComponent<GamePlayInfoCtrl>().ResetInfo();
    }

    /// <summary>
    /// Toggles the skin shop; opening starts on the skin that is currently selected.
    /// </summary>
    public void OnClickSkinShopButton()
    {
        if (!_skinShopInfo.isOpen)
        {
            OpenSkinBuyUI();
            _skinShopInfo.currentSkinIdx.SetValue(DataMgr.Instance.GetSelectedSkin());
            _skinShopInfo.isOpen = true;
            SetCurrentSkinInfo();

           SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT, 1.0f);
        }
        else
        {
            CloseSkinBuyUI();
            _skinShopInfo.isOpen = false;

            //팝업창이 끝나는 시점에 클릭음이 나도록 설정
            StartCoroutine(DelaySound(0.4f, SoundDefine.FX.BUTTON_EFFECT));
        }
    }

    /// <summary>
    /// Waits t seconds, then plays effect sound fx at full volume.
    /// </summary>
    IEnumerator DelaySound(float t, int fx)
    {
        yield return new WaitForSeconds(t);
        SoundMgr.Instance.PlayFX(fx, 1.0f);
    }

    /// <summary>
    /// The target index is read right after the rotation starts, so the title and buttons already
    /// show the skin being rotated to.
    /// </summary>
    public void OnClickSkinLeftButton()
    {
        _skinPCListCtrl.StartMoveLeft();
        _skinShopInfo.currentSkinIdx.SetValue(_skinPCListCtrl.GetTargetIdx());
        SetCurrentSkinInfo();
    }

    public void OnClickSkinRightButton()
    {
        _skinPCListCtrl.StartMoveRight();
        _skinShopInfo.currentSkinIdx.SetValue(_skinPCListCtrl.GetTargetIdx());
        SetCurrentSkinInfo();
    }

    /// <summary>
    /// Ignored while the carousel is rotating, so the index being bought always matches the skin on
    /// screen. The result arrives later through OpenPurchaseResult.
    /// </summary>
    public void OnClickSkinBuyButton()
    {
        if (!_skinPCListCtrl.NowMoving())
        {
            OpenSubPopup(SubPopupType.Connecting, -1, string.Empty);
            _currentBuyingItemIdx.SetValue(_skinShopInfo.currentSkinIdx.GetValue());
            SIS.IAPManager.PurchaseProduct(DataMgr.Instance.GetSkinMarketID(_skinShopInfo.currentSkinIdx.GetValue()));
        }
    }

    IEnumerator TestSkinPurchaseDelay()
    {
        yield return new WaitForSeconds(3.0f);
        SIS.IAPManager.PurchaseProduct(DataMgr.Instance.GetSkinMarketID(_skinShopInfo.currentSkinIdx.GetValue()));
    }

    /// <summary>
    /// Selects and saves the shown skin; only reachable when the skin is owned, because
    /// SyncSkinShopButton shows the select button only then.
    /// </summary>
    public void OnClickSkinSelectButton()
    {
        if (!_skinPCListCtrl.NowMoving())
        {
            DataMgr.Instance.SetSelectedSkinIdx(_skinShopInfo.currentSkinIdx.GetValue());
            DataMgr.Instance.SavePlayerData();

            SyncSkinShopButton();
        }
    }

    //현재 인덱스 반환 핸들러
    public void NoticeSkinListMovingEnd(int currentIdx)
    {
        _skinShopInfo.currentSkinIdx.SetValue(currentIdx);
    }

    /// <summary>
    /// Called when any scale of the event badge ends; it is hidden only after scaling down to index
    /// 0, not after scaling up.
    /// </summary>
    public void NoticeSkinBuyEventPopupScaleEnd()
    {
        if(_skinShopEventPopupMoving.GetCurrentScaleIdx() == 0)
        {
            _skinBuyEventPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Owned skins show select or already-selected; unowned skins show the buy button with a price,
    /// plus an optional event badge.
    /// </summary>
    public void SyncSkinShopButton()
    {
        if (DataMgr.Instance.GetSkinOpen(_skinShopInfo.currentSkinIdx.GetValue()))
        {
            _skinBuyButton.SetActive(false);
            _skinBuyEventPopup.SetActive(false);
            _skinSelectButton.SetActive(true);

            if (_skinShopInfo.currentSkinIdx.GetValue() == DataMgr.Instance.GetSelectedSkin())
            {
                _skinSelectText.SetActive(false);
                _skinSelectedText.SetActive(true);
            }
            else
            {
                _skinSelectText.SetActive(true);
                _skinSelectedText.SetActive(false);
            }
        }
        else
        {
            _skinBuyButton.SetActive(true);

            int skinIdx = _skinShopInfo.currentSkinIdx.GetValue();

            _skinShopBuyTextCtrl.text = DataMgr.Instance.GetSkinPrice(skinIdx);

            if(DataMgr.Instance.GetSkinShopEvent(skinIdx))
            {
                // Clears the shared builder before reuse, because the same instance also builds
                // purchase and restore texts.
                _uiTextBuilder.Remove(0, _uiTextBuilder.Length);
                // The event text is a format string filled with two event options of this skin.
                _uiTextBuilder.AppendFormat(DataMgr.Instance.GetSkinEventText(skinIdx), DataMgr.Instance.GetSkinShopEventOption1(skinIdx), DataMgr.Instance.GetSkinShopEventOption2(skinIdx));
                _skinBuyEventTextCtrl.text = _uiTextBuilder.ToString();
                _skinBuyEventTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

                _skinBuyEventPopup.SetActive(true);
                // The badge pops in from scale 0 each time an event skin is shown, even if it was
                // already visible.
                _skinShopEventPopupMoving.SetScale(0);
                _skinShopEventPopupMoving.StartScale(1, 0f, 0.08f, 0.7f);
            }
            else
            {
                // Only a badge that is still visible is scaled down; its scale-end handler then
                // hides it.
                if (_skinBuyEventPopup.activeSelf)
                    _skinShopEventPopupMoving.StartScale(0, 0f, -0.08f, 0.4f);
            }

            _skinSelectButton.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the name of the shown skin in the current language's font, then refreshes the buttons.
    /// </summary>
    public void SetCurrentSkinInfo()
    {
        _skinShopTitleTextCtrl.text = DataMgr.Instance.GetSkinName(_skinShopInfo.currentSkinIdx.GetValue());
        _skinShopTitleTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

        SyncSkinShopButton();
    }

    /// <summary>
    /// The menu pieces slide out at once with a negative elastic value, and the shop pieces are
    /// reset to position 0 and slide in 0.4 s later.
    /// </summary>
    public void OpenSkinBuyUI()
    {
        float menuElasticRatio = -0.07f;
        float menuElasticTiming = 0.4f;

        float shopDelay = 0.4f;
        float shopElasticRatio = 0.07f;
        float shopElasticTiming = 0.6f;

        _gamePlayInfoMoving.StartMove(1, 0.0f, menuElasticRatio, menuElasticTiming);
        _skillButtonMoving.StartMove(1, 0.0f, menuElasticRatio, menuElasticTiming);
        _replayButtonMoving.StartMove(1, 0.0f, menuElasticRatio, menuElasticTiming);
        _gameCenterButtonMoving.StartMove(1, 0.0f, menuElasticRatio, menuElasticTiming);
        _catoonButtonMoving.StartMove(1, 0.0f, menuElasticRatio, menuElasticTiming);

        // If the story level list is open it is slid back instead; the mode info buttons are
        // already off screen at position 1 then.
        if(_storyLevelListMovingCtrl.GetCurrentPosition() == 1)
        {
            _storyLevelListMovingCtrl.StartMove(0, 0, menuElasticRatio, menuElasticTiming);
        }
        else
        {
            _defnecModeInfoMovingCtrl.StartMove(1, 0.0f, menuElasticRatio, menuElasticTiming);
            _storyModeInfoMovingCtrl.StartMove(1, 0.0f, menuElasticRatio, menuElasticTiming);
        }

        // Removes a pending close handler so a close that has not finished cannot hide the shop
        // that is being opened again.
        _skinShopTitleMoving.DeleteNoticeMovingEnd(NoticeSkinShopCloseAniEnd);
        _skinShopTitleMoving.SetPosition(0);
        _skinShopTitleMoving.StartMove(1, shopDelay, shopElasticRatio, shopElasticTiming);
        
        _skinShopBuySelectMoving.SetPosition(0);
        _skinShopBuySelectMoving.StartMove(1, shopDelay, shopElasticRatio, shopElasticTiming);

        _skinShopLeftMoving.SetPosition(0);
        _skinShopLeftMoving.StartMove(1, shopDelay, shopElasticRatio, shopElasticTiming);

        _skinShopRightMoving.SetPosition(0);
        _skinShopRightMoving.StartMove(1, shopDelay, shopElasticRatio, shopElasticTiming);

        _skinShop.SetActive(true);

        _skinPCListCtrl.SetActiveList(true);

        SetCurrentSkinInfo();
    }

    public void NoticeSkinShopCloseAniEnd()
    {
        _skinShop.SetActive(false);
        _skinShopTitleMoving.DeleteNoticeMovingEnd(NoticeSkinShopCloseAniEnd);
    }

    /// <summary>
    /// Reverse of OpenSkinBuyUI: the shop pieces leave after 0.4 s and the menu returns after 0.8
    /// s, so the two never cross.
    /// </summary>
    public void CloseSkinBuyUI()
    {
        float shopDelay = 0.4f;
        float shopElasticRatio = -0.07f;
        float shopElasticTiming = 0.4f;

        float menuDelay = shopDelay + 0.4f;
        float menuElasticRatio = 0.07f;
        float menuElasticTiming = 0.6f;

        _gamePlayInfoMoving.StartMove(0, menuDelay, menuElasticRatio, menuElasticTiming);
        _skillButtonMoving.StartMove(0, menuDelay, menuElasticRatio, menuElasticTiming);
        _replayButtonMoving.StartMove(0, menuDelay, menuElasticRatio, menuElasticTiming);
        _gameCenterButtonMoving.StartMove(0, menuDelay, menuElasticRatio, menuElasticTiming);
        _catoonButtonMoving.StartMove(0, menuDelay, menuElasticRatio, menuElasticTiming);
        _defnecModeInfoMovingCtrl.StartMove(0, menuDelay, menuElasticRatio, menuElasticTiming);
        _storyModeInfoMovingCtrl.StartMove(0, menuDelay, menuElasticRatio, menuElasticTiming);

        _skinShopTitleMoving.StartMove(0, shopDelay, shopElasticRatio, shopElasticTiming);
        _skinShopBuySelectMoving.StartMove(0, shopDelay, shopElasticRatio, shopElasticTiming);
        _skinShopLeftMoving.StartMove(0, shopDelay, shopElasticRatio, shopElasticTiming);
        _skinShopRightMoving.StartMove(0, shopDelay, shopElasticRatio, shopElasticTiming);

        // When the title finishes leaving, the whole shop object is hidden; the handler removes
        // itself.
        _skinShopTitleMoving.AddNoticeMovingEnd(NoticeSkinShopCloseAniEnd);

        _skinPCListCtrl.SetActiveList(false);
    }

    /// <summary>
    /// Slides the two mode buttons out at once and the level list in 0.2 s later.
    /// </summary>
    public void OpenStoryModeLevelList()
    {
        float modeInfoElasticRatio = -0.07f;
        float modeInfoElasticTiming = 0.4f;

        float listDelay = 0.2f;
        float listElasticRatio = 0.07f;
        float listElasticTiming = 0.6f;

        _defnecModeInfoMovingCtrl.StartMove(1, 0.0f, modeInfoElasticRatio, modeInfoElasticTiming);
        _storyModeInfoMovingCtrl.StartMove(1, 0.0f, modeInfoElasticRatio, modeInfoElasticTiming);

        _storyLevelListMovingCtrl.StartMove(1, listDelay, listElasticRatio, listElasticTiming);

        SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT, 1.0f);
    }

    /// <summary>
    /// Reverse of OpenStoryModeLevelList: the list leaves at once and the mode buttons return after
    /// 0.2 s.
    /// </summary>
    public void CloseStoryModeLevelList()
    {
        float modeInfoDelay = 0.2f;
        float modeInfoElasticRatio = 0.07f;
        float modeInfoElasticTiming = 0.6f;

        float listDelay = 0f;
        float listElasticRatio = -0.1f;
        float listElasticTiming = 0.4f;

        _defnecModeInfoMovingCtrl.StartMove(0, modeInfoDelay, modeInfoElasticRatio, modeInfoElasticTiming);
        _storyModeInfoMovingCtrl.StartMove(0, modeInfoDelay, modeInfoElasticRatio, modeInfoElasticTiming);

        _storyLevelListMovingCtrl.StartMove(0, listDelay, listElasticRatio, listElasticTiming);

        SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT, 1.0f);
    }

    /// <summary>
    /// A pending in-game request takes the whole frame: popups, back key and timeouts are not
    /// updated on that frame.
    /// </summary>
    void Update()
    {
        if (_goIngame)
        {
            _nowGoingInGame = true;
            _goIngame = false;
            Fader.Instance.SetColor(Color.black);
            // Fades to black over one second and then loads the in-game scene named by the data
            // manager.
            Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());
        }
        else
        {
            //back 버튼을 누르면 팝업창을 꺼버림
            UpdateAndroidBackButton();

            //팝업켰을때 배경 fade
            UpdatePopupMoving();

            //gps button
            UpdateGPGSButtonMoving();

            //상점 연결 체크중..
            if (_connectingCircle.activeSelf)
            {
                // Runs only while the connecting circle is shown and a countdown is set; when 40 s
                // pass without a result, a restore request is sent to the store.
                if (_connectWatingTime > 0)
                {
                    _connectWatingTime -= Time.deltaTime;

                    if (_connectWatingTime <= 0f)
                    {
                        _isWatingRestore = true;
                        SIS.IAPManager.PurchaseProduct("restore");
                    }
                }
            }
        }
    }
    
    IEnumerator WaitBGM()
    {
        yield return new WaitForSeconds(1);
        SoundMgr.Instance.PlayBGM(20000);
    }
    

//back앱을 누르면 처리되는 함수
    void UpdateAndroidBackButton()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (_currentPopupType == PopupType.None)
            {
                if (_popupState == PopupState.Disable)
                {
                    OpenPopup(PopupType.Exit);
                }
            }
            else
            {
                OnClickCloseAreaButton();
            }
        }
    }

    /// <summary>
    /// Accepts a level up to one past the last cleared level, or any level for a replay; for
    /// example with level 4 cleared, levels up to 5 can start. The scene load itself happens in the
    /// next Update.
    /// </summary>
    public void GoInGame(int level, bool isReplay = false, ReplayDataMgr.SaveType replayType = ReplayDataMgr.SaveType.New)
    {
        if (_goIngame == false
            && _nowGoingInGame == false)
        {
            if (DataMgr.Instance.GetLastClearLevel() + 1 >= level || isReplay == true)
            {
                _goIngame = true;

                DataMgr.Instance.SetCurrentLevel(level);

                if(isReplay == true)
                {
                    // Replay data is loaded before the scene changes so the in-game scene can play
                    // it back.
                    DataMgr.Instance._replayDataMgr.LoadReplayData(level,replayType);
                }
            }
        }
    }

    void SyncBGMFlag()
    {
        _bgmOnImage.SetActive(DataMgr.Instance.GetBGMFlag());
        _bgmOffImage.SetActive(!DataMgr.Instance.GetBGMFlag());
    }

    void SyncFXFlag()
    {
        _fxOnImage.SetActive(DataMgr.Instance.GetFXFlag());
        _fxOffImage.SetActive(!DataMgr.Instance.GetFXFlag());
    }

    /// <summary>
    /// The hero's fake shadow is shown only when real light shadows are off, so exactly one of them
    /// is visible.
    /// </summary>
    void SyncShadowFlag()
    {
        _pcCtrl.SetActiveUnderShadow(!DataMgr.Instance.GetShadowFlag());

        if (DataMgr.Instance.GetShadowFlag())
        {
            _lightCtrl.shadows = LightShadows.Hard;
        }
        else
        {
            _lightCtrl.shadows = LightShadows.None;
        }

        _shadowOnImage.SetActive(DataMgr.Instance.GetShadowFlag());
        _shadowOffImage.SetActive(!DataMgr.Instance.GetShadowFlag());
    }

    /// <summary>
    /// Resets the popup system to Disable with no current object and hides the popups listed here.
    /// </summary>
    void InitPopupState()
    {
        _popupPanel.SetActive(false);
        _currentPopupObject = null;
        _popupState = PopupState.Disable;

        _skillPopup.SetActive(false);
        _defencePopup.SetActive(false);
        _targetRangePopup.SetActive(false);
        _replayListPopup.SetActive(false);
        _ExitPopup.SetActive(false);
    }

    /// <summary>
    /// Builds the purchase message in the current language: success fills the skin name, failure
    /// fills the skin name and the given message.
    /// </summary>
    public string GetIAPPopupResultString(bool success, int idx, string msg)
    {
        _uiTextBuilder.Remove(0, _uiTextBuilder.Length);
        if (!success)
        {
            _uiTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30032), DataMgr.Instance.GetSkinNameText(idx), msg);
        }
        else
        {
            _uiTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30031), DataMgr.Instance.GetSkinNameText(idx));
        }

        return _uiTextBuilder.ToString();
    }

    /// <summary>
    /// -1 and 0 each return their own fixed text without formatting; any other count is inserted
    /// into a format, for example 3 restored items.
    /// </summary>
    public string GetResotreResultString(int count)
    {
        _uiTextBuilder.Remove(0, _uiTextBuilder.Length);
        if (count == -1)
        {
            return DataMgr.Instance._multiLangMgr.GetString(30035);
        }
        else if (count == 0)
        {
            return DataMgr.Instance._multiLangMgr.GetString(30033);
        }
        _uiTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30034), count);
        return _uiTextBuilder.ToString();
    }

    /// <summary>
    /// Scale-end handler shared by both sub popups; it hides the shown sub popup and its dim panel
    /// only when it has scaled down to 0.
    /// </summary>
    public void NoticeSubPopupScale()
    {
        if(_currentSubpopup == SubPopupType.Connecting)
        {
            if(_connectingCircleMovingCtrl.GetCurrentScaleIdx() == 0)
            {
                _connectingCircle.SetActive(false);
                _subPopupPanel.SetActive(false);
            }
        }
        else
        {
            if(_purchaseResultPopupMovingCtrl.GetCurrentScaleIdx() == 0)
            {
                _purchaseResutlPopup.SetActive(false);
                _subPopupPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// option is a skin or item index for purchase results and a restore count for restore results.
    /// </summary>
    public void OpenSubPopup(SubPopupType subPopupType, int option, string msg)
    {
        _subPopupPanel.SetActive(true);

        // Every result popup hides the connecting circle and stops the timeout countdown, so a
        // late timeout cannot send a restore after a result has arrived.
        if(subPopupType != SubPopupType.Connecting)
        {
            _connectingCircle.SetActive(false);

            _purchaseResutlPopup.SetActive(true);
            _purchaseResultPopupMovingCtrl.SetScale(0);
            _purchaseResultPopupMovingCtrl.StartScale(1, 0, 0.05f, 0.7f);

           
            _connectWatingTime = -1f;
            _isWatingRestore = false;
        }
        
        switch (subPopupType)
        {
            case SubPopupType.PurchaseResultSuccess:
                SoundMgr.Instance.PlayFX(3, 1.0f);
                SoundMgr.Instance.PlayFX(5, 1.0f);
                _purchaseResultPopupTextCtrl.text = GetIAPPopupResultString(true, option, string.Empty);
                _purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                break;

            case SubPopupType.PurchaseResultFailed:
                _purchaseResultPopupTextCtrl.text = GetIAPPopupResultString(false, option, msg);
                _purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                break;

            case SubPopupType.RestorePurchaseSuccess:
                SoundMgr.Instance.PlayFX(3, 1.0f);
                SoundMgr.Instance.PlayFX(5, 1.0f);
                _purchaseResultPopupTextCtrl.text = GetResotreResultString(option);
                _purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                break;

            case SubPopupType.RestorePurchaseFailed:
                _purchaseResultPopupTextCtrl.text = GetResotreResultString(option);
                _purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                break;

            case SubPopupType.Connecting:
                // Gives the store 40 s to answer before Update sends a restore request.
                _connectWatingTime = 40f;
                _isWatingRestore = false;

                _connectingCircle.SetActive(true);

                _connectingCircleMovingCtrl.SetScale(0);
                _connectingCircleMovingCtrl.StartScale(1, 0, 0.05f, 0.7f);
                
                break;
        }

        _currentSubpopup = subPopupType;
    }

    /// <summary>
    /// Only starts the scale-down; NoticeSubPopupScale hides the objects when it ends.
    /// </summary>
    public void CloseSubPopup()
    {
        switch (_currentSubpopup)
        {
            case SubPopupType.PurchaseResultSuccess:
            case SubPopupType.PurchaseResultFailed:
            case SubPopupType.RestorePurchaseSuccess:
            case SubPopupType.RestorePurchaseFailed:
                _purchaseResultPopupMovingCtrl.StartScale(0, 0, -0.05f, 0.4f);
                break;

            case SubPopupType.Connecting:
                _connectingCircleMovingCtrl.StartScale(0, 0, -0.05f, 0.4f);
                break;
        }
    }

    //팝업을 오픈하고 실제로 보여주는 부분이 움직임
    void OpenPopup(PopupType popupType, int option = -1)
    {
        _popupPanel.SetActive(true);
        //option => 어떤 스킬을 하이라이트 할 것인지 표시

        //kinds of popup
        switch (popupType)
        {
            case PopupType.MainMenu:
                {
                    _currentPopupObject = _menuPopup;
                    SyncBGMFlag();
                    SyncFXFlag();
                    SyncShadowFlag();
                    SyncBloodEffect();

                    {
                        // The slider maps sensitivity 0.2..1.0 onto 0..1, for example 0.6 gives
                        // (0.6 - 0.2) / 0.8 = 0.5. The number shows the whole part and the
                        // hundredths, so 0.6 shows 0 and 60.
                        float junSensiValue = DataMgr.Instance.GetJosystickSensitivity();
                        _joystickSensitivitySlider.value = (junSensiValue - 0.20f) / 0.8f;
                        _joystickSensitivityNumberCtrl.SetNumber((int)junSensiValue, (int)(junSensiValue * 100f) % 100);

                        // The slider maps joystick scale 0.5..1.0 onto 0..1, for example 0.75
                        // gives 0.5.
                        _joystickSizeSlider.value = (DataMgr.Instance.GetJoystickScale() - 0.5f) / 0.5f;
                        _joystickImage.transform.localScale = Vector3.one * DataMgr.Instance.GetJoystickScale();
                    }
                    _selectLanguageButtonCtrl.DeActiveSelectPopup();
                    break;
                }
            case PopupType.SkillPage:
                {
                    _currentPopupObject = _skillPopup;
                    break;
                }
            case PopupType.DefenceMode:
                {
                    _currentPopupObject = _defencePopup;
                    break;
                }
            case PopupType.TargetRangeMode:
                {
                    _currentPopupObject = _targetRangePopup;
                    break;
                }
            case PopupType.ReplayList:
                {
                    _currentPopupObject = _replayListPopup;
                    break;
                }
            case PopupType.Exit:
                {
                    _currentPopupObject = _ExitPopup;
                    break;
                }
            case PopupType.GoogleIndieFestival:
                {
                    _currentPopupObject = _googleFestivalPopup;
                    break;
                }
            case PopupType.GoogleIndieFestival_Limit:
                {
                    _currentPopupObject = _googleFestivalPopup_Limit;
                    break;
                }
			case PopupType.DefenceRankList:
				{
					_currentPopupObject = _defenceRankListPopup;
					break;
				}
			case PopupType.StoryRankList:
				{
					_currentPopupObject = _storyRankListPopup;
                    _storyModeRankInfoText.SetActive(false);
                    _storyModeRankInfoTextMovingCtrl.SetScale(0);
					break;
				}
			default:
                {
                }
                break;
        }
        // Opening again while a popup is open replaces the current object without hiding the old
        // one.
        _popupState = PopupState.Open;
        _currentPopupObject.SetActive(true);
        _currentPopupType = popupType;

        // Half the panel height plus half the popup height places the popup just past the panel's
        // top edge. For example, 1280 and 800 give 640 + 400 = 1040.
        float hiddenY = (_popupPanelRT.rect.height * 0.5f) + (_popupMoveObjectRT.rect.height * 0.5f);
        _popupMoveObjectRT.anchoredPosition3D = new Vector3(_popupMoveObjectFirstPosition.x, hiddenY, _popupMoveObjectFirstPosition.z);

        // Tweens y from the hidden position to the resting y over _popupMoveTime; _startV keeps
        // the hidden y for closing.
        MyUtil.InitValueWithTimeRatio(ref _popupMoveInfo, hiddenY, _popupMoveObjectFirstPosition.y, _popupMoveTime, 0.0f, 0.05f, 0.7f);

        // Dim starts fully transparent; UpdatePopupMoving raises its alpha as the popup moves in.
        _popupPanelImage.color = new Color(_popupPanelImageFirstColor.r, _popupPanelImageFirstColor.g,
            _popupPanelImageFirstColor.b, 0.0f
            );

        // Hides the leaderboard buttons so they do not stay over the popup.
        SetActiveGPGSButton(false);

        SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT, 1.0f);
    }

//팝업창 닫을 때
    void CloseCurrentPopup()
    {
        // Does nothing when no popup is logically open, so repeated close requests are harmless.
        if (_currentPopupType != PopupType.None)
        {
            //kinds of popup close call back
            switch (_currentPopupType)
            {
                case PopupType.MainMenu:
                    {
                        _selectLanguageButtonCtrl.SetActiveSelectPopup(false);
                        // Options and skill choices are saved when their popups close, not on
                        // every change.
                        DataMgr.Instance.SaveOption();
                        break;
                    }
                case PopupType.SkillPage:
                    {
                        DataMgr.Instance.SavePlayerData();
                        _newSelectSkillArrow.SetActive(DataMgr.Instance.CheckNoSelectSkill());
                        _skillPageCtrl.SetActivePopup(false);
                        break;
                    }
                default:
                    {
                    }
                    break;
            }
            // Tweens from the current y, which may be partway in, back to the hidden y stored when
            // the popup opened.
            MyUtil.InitValueWithTimeRatio(ref _popupMoveInfo, _popupMoveObjectRT.anchoredPosition3D.y, _popupMoveInfo._startV, _popupMoveTime, 0.0f, -0.1f, 0.3f);

            // The type is cleared at once, but the objects stay active until UpdatePopupMoving
            // sees the slide end.
            _currentPopupType = PopupType.None;
            _popupState = PopupState.Close;

            SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT, 1.0f);
        }
    }
    
    void UpdatePopupMoving()
    {
        if(_popupMoveInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _popupMoveInfo, Time.deltaTime, true);
            _popupMoveObjectRT.anchoredPosition3D = new Vector3(_popupMoveObjectRT.anchoredPosition3D.x, _popupMoveInfo._currentV, _popupMoveObjectRT.anchoredPosition3D.z);

            // The dim alpha follows the fraction of tween time passed. For example, with an editor
            // alpha of 0.6, halfway through gives 0.3 when opening and 0.6 - 0.3 = 0.3 when
            // closing.
            float ratio = _popupMoveInfo._currentTime / _popupMoveInfo._targetTime;
            if (_popupState == PopupState.Open)
            {
                Color panelColor = _popupPanelImageFirstColor;
                panelColor.a = _popupPanelImageFirstColor.a * ratio;
                _popupPanelImage.color = panelColor;
            }
            else
            {
                Color panelColor = _popupPanelImageFirstColor;
                panelColor.a = _popupPanelImageFirstColor.a - (_popupPanelImageFirstColor.a * ratio);
                _popupPanelImage.color = panelColor;
            }

            // Once the tween stops, an opening popup becomes Idle and a closing one is hidden with
            // its dim panel.
            if(!_popupMoveInfo._isChanging)
            {
                if(_popupState == PopupState.Open)
                {
                    _popupState = PopupState.Idle;
                }
                else if(_popupState == PopupState.Close)
                {
                    _popupPanel.SetActive(false);
                    _currentPopupObject.SetActive(false);
                    _popupState = PopupState.Disable;
                }
            }
        }
    }

    /// <summary>
    /// Tests a screen point against both leaderboard buttons using the UI camera, and only while
    /// they are shown.
    /// </summary>
    public bool IsTouchedGPGSButtonArea(Vector2 point)
    {
        if(_leaderBoardButton.activeSelf)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(_leaderBoardRT, point, _uiCamera))
            {
                return true;
            }
            else if (RectTransformUtility.RectangleContainsScreenPoint(_achievementRT, point, _uiCamera))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Slides both buttons between x = 0 and their resting x over 0.25 s; a request that matches
    /// the current active state is ignored.
    /// </summary>
    public void SetActiveGPGSButton(bool active)
    {
        if(_leaderBoardButton.activeSelf != active)
        {
            float moveTime = 0.25f;

            if (active)
            {

                _leaderBoardButton.SetActive(true);
                _achievementButton.SetActive(true);

                MyUtil.InitValueWithTimeRatio(ref _leaderBoardButtonAniInfo, 0.0f, _leaderBoardFirstX, moveTime, 0f, 0f, 0f);
                MyUtil.InitValueWithTimeRatio(ref _achievementButtonAniInfo, 0.0f, _achievemnetFirstX, moveTime, 0f, 0f, 0f);
            }
            else
            {

                // Hiding only starts the slide; UpdateGPGSButtonMoving hides the objects when it
                // ends.
                MyUtil.InitValueWithTimeRatio(ref _leaderBoardButtonAniInfo, _leaderBoardFirstX, 0.0f, moveTime, 0.0f, 0f, 0f);
                MyUtil.InitValueWithTimeRatio(ref _achievementButtonAniInfo, _achievemnetFirstX, 0.0f, moveTime, 0.0f, 0f, 0f);
            }
        }
    }

    private void UpdateGPGSButtonMoving()
    {
        // Only the leaderboard tween is checked; both tweens share the same time, so the
        // achievement button finishes on the same frame.
        if(_leaderBoardButtonAniInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _leaderBoardButtonAniInfo, Time.deltaTime, true);
            MyUtil.UpdateValueWithTimeRatio(ref _achievementButtonAniInfo, Time.deltaTime, true);

            _leaderBoardRT.anchoredPosition3D = new Vector3(_leaderBoardButtonAniInfo._currentV, _leaderBoardRT.anchoredPosition3D.y, _leaderBoardRT.anchoredPosition3D.z);
            _achievementRT.anchoredPosition3D = new Vector3(_achievementButtonAniInfo._currentV, _achievementRT.anchoredPosition3D.y, _achievementRT.anchoredPosition3D.z);

            if(!_leaderBoardButtonAniInfo._isChanging)
            {
                // A target of 0 marks a hide slide, so both buttons are hidden when it ends.
                if (_leaderBoardButtonAniInfo._targetV == 0f)
                {
                    _leaderBoardButton.SetActive(false);
                    _achievementButton.SetActive(false);
                }
            }
        }
    }

    //popupmgr의 상태제어
    public bool GetActivePopup()
    {
        return _popupPanel.activeSelf;
    }

    public void OnClickMenuButton()
    {
        OpenPopup(PopupType.MainMenu);
    }

    public void OnClickCloseAreaButton()
    {
        CloseCurrentPopup();
    }

    /// <summary>
    /// The flag returned by the switch decides whether music stops or restarts.
    /// </summary>
    public void OnClickBGMButton()
    {
        if (!DataMgr.Instance.SwitchBGMFlag())
        {
            SoundMgr.Instance.StopBGM();
        }
        else
        {
            SoundMgr.Instance.PlayBGM(20000);
        }

        SyncBGMFlag();
        DataMgr.Instance.SaveOption();
    }

    /// <summary>
    /// Turning effects off also stops any effect sound playing now.
    /// </summary>
    public void OnClickFXButton()
    {
        if (!DataMgr.Instance.SwitchFXFlag())
        {
            SoundMgr.Instance.StopFX();
        }

        SyncFXFlag();
        DataMgr.Instance.SaveOption();
    }

    public void OnClickShadowButton()
    {
        DataMgr.Instance.SwitchShadowFlag();
        SyncShadowFlag();
        DataMgr.Instance.SaveOption();
    }

    public void OnClickHomePageButton()
    {
        Application.OpenURL("https://homepage.example/");
    }

    public void OnClickEmailButton()
    {
        MyUtil.GoFeedbackEMail(1);
    }

    /// <summary>
    /// Deletes the saved data and reloads the main menu scene so everything is rebuilt from the
    /// reset data.
    /// </summary>
    public void OnClickResetDataButton()
    {
        DataMgr.Instance.ResetFileSaveData();
        Fader.Instance.SetColor(Color.black);
        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu");
    }

    public void OnClickRecoverDataButton()
    {
    }

    public void OnClickSaveCloudButton()
    {
    }

    /// <summary>
    /// Resets the credit panel to scale 0 before showing it so it always pops in from nothing.
    /// </summary>
    public void OnClickOpenCredit()
    {
        _creditPanelCtrl.SetScale(0);
        _creditPanel.SetActive(true);
        _creditPanelCtrl.StartScale(1, 0, 0.07f, 0.7f);
    }

    /// <summary>
    /// Removes itself after hiding the panel, so the next scale-up end does not hide it.
    /// </summary>
    public void NoticeCreditPanelScale()
    {
        _creditPanelCtrl.DeleteNoticeScaleEnd(NoticeCreditPanelScale);
        _creditPanel.SetActive(false);
    }

    /// <summary>
    /// The hide handler is registered only here, for the scale-down that follows.
    /// </summary>
    public void OnClickCloseCredit()
    {
        _creditPanelCtrl.AddNoticeScaleEnd(NoticeCreditPanelScale);
        _creditPanelCtrl.StartScale(0, 0, -0.07f, 0.4f);
    }

    /// <summary>
    /// Marks each store product the store database reports as purchased as owned in the game data,
    /// then shows how many were found.
    /// </summary>
    public void OnClickRestorePurchaseButton()
    {
        int restoreCount = 0;
        for (int i = 0; i < DataMgr.Instance.GetIAPCount() ; i++)
        {
            if (SIS.DBManager.isPurchased(DataMgr.Instance.GetIAPProductID(i)))
            {
                Debug.Log("restore itemp = " + i);
                DataMgr.Instance.SetOpenIAPItem(i);
                restoreCount++;
            }
        }

        // A restored no-ads purchase also hides the remove-ads button.
        if (DataMgr.Instance.NoAds())
        {
            NoAdButtonActive(false);
        }

        OpenRestoreResultPopup(true, restoreCount);
    }

    //인앱 구매
    public void OnClickRemoveAdsButton()
    {
        OpenSubPopup(SubPopupType.Connecting, -1, string.Empty);
        _currentBuyingItemIdx.SetValue(DataMgr.Instance.GetRemoveAdsShopIdx());
        
        SIS.IAPManager.PurchaseProduct("removeAds");
    }

    IEnumerator TestPurchaseDelay()
    {
        yield return new WaitForSeconds(3.0f);
        SIS.IAPManager.PurchaseProduct("removeAds");
    }


    public void NoAdButtonActive(bool active)
    {
        _noAdsButton.SetActive(active);
    }

    /// <summary>
    /// Applies a finished purchase: the no-ads item turns off ads, and any other index is unlocked
    /// as a skin and selected.
    /// </summary>
    public void OpenPurchaseResult(bool success, string pid)
    {
        if (success)
        {
            int purchaseIdx = DataMgr.Instance.GetIAPItemIdxWithProductID(pid);
            // An index of 0 is taken as not found, and the index recorded when the purchase
            // started is used instead.
            if(purchaseIdx == 0)
            {
                Debug.Log("OpenPurchaseResult == 0");
                purchaseIdx = _currentBuyingItemIdx.GetValue();
            }

            if (purchaseIdx == DataMgr.Instance.GetRemoveAdsShopIdx())
            {
                DataMgr.Instance.SetNoAds(true);
                NoAdButtonActive(false);
            }
            else
            {
                DataMgr.Instance.AddSkinOpen(purchaseIdx);
                DataMgr.Instance.SetSelectedSkinIdx(purchaseIdx);

                DataMgr.Instance.SavePlayerData();

                SyncSkinShopButton();
            }

            OpenSubPopup(SubPopupType.PurchaseResultSuccess, purchaseIdx, string.Empty);

            // The in-flight index is cleared only on success; after a failure it still holds the
            // item that was tried.
            _currentBuyingItemIdx.SetValue(-1);
        }
        else
        {
            // On failure the second argument is passed on as the message inserted in the failure
            // text.
            OpenSubPopup(SubPopupType.PurchaseResultFailed, _currentBuyingItemIdx.GetValue(), pid);
        }
    }

    public void OpenRestoreResultPopup(bool success, int count)
    {
        if(success)
        {
            OpenSubPopup(SubPopupType.RestorePurchaseSuccess, count, string.Empty);
            // Refreshes the shop buttons if the shop is open, so restored skins show as owned at
            // once.
            if (_skinShop.activeSelf)
                SyncSkinShopButton();
        }
        else
        {
            OpenSubPopup(SubPopupType.RestorePurchaseFailed, -1, string.Empty);
        }
    }

    /// <summary>
    /// Hides the lock popup only after it scales down to 0.
    /// </summary>
    public void NoticeDefenceModeLockPopupEnd()
    {
        if(_defenceModeLockPopupCtrl.GetCurrentScaleIdx() == 0)
        {
            _defenceModeLockPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Starts defence mode when unlocked; otherwise toggles the lock popup, ignoring clicks while
    /// it is still scaling.
    /// </summary>
    public void OnClickDefenceMode()
    {
        if (DataMgr.Instance.GetLastClearLevel() >= DataMgr.Instance.GetGameSettingData(0))
        {
            Fader.Instance.SetColor(Color.black);
            Fader.Instance.FadeIn(1.0f).LoadLevel("scDefence_2");
        }
        else
        {
            if (_defenceModeLockPopupCtrl.GetState() != UIMovingCtrl.MovingState.Moving)
            {
                if(_defenceModeLockPopupCtrl.GetCurrentScaleIdx() == 0)
                {
                    _defenceModeLockPopup.SetActive(true);
                    _defenceModeLockPopupCtrl.StartScale(1, 0f, 0f, 0f);
                }
                else
                {
                    _defenceModeLockPopupCtrl.StartScale(0, 0f, 0f, 0f);
                }
            }
        }
    }

    public void OnClickDefenceRankList()
    {
        OpenPopup(PopupType.DefenceRankList);
    }

    public void OnClickStoryRankList()
    {
        OpenPopup(PopupType.StoryRankList);
    }

	/// <summary>
	/// Starts only while a popup is fully open, so a click during a slide does nothing.
	/// </summary>
	public void OnClickTargetRangeMode()
    {
        if(_popupState == PopupState.Idle)
        {
            Fader.Instance.SetColor(Color.black);
            Fader.Instance.FadeIn(1.0f).LoadLevel("scTarget_1");
        }
    }

    public void OnClickSkillPageOpenButton()
    {
        OpenPopup(PopupType.SkillPage);
    }

    /// <summary>
    /// Closing is allowed only once the popup has finished sliding in.
    /// </summary>
    public void OnClickSkillPageCloseButton()
    {
        if (_popupState == PopupState.Idle)
        {
            CloseCurrentPopup();
        }
    }

    public void OnClickDefencePopupButton()
    {
        OpenPopup(PopupType.DefenceMode);
    }

    public void OnClickTargetRangePopupButton()
    {
        OpenPopup(PopupType.TargetRangeMode);
    }

    public void OnClickReplayPageButton()
    {
        OpenPopup(PopupType.ReplayList);
    }

    public void OnClickGoogleIndeFestivalButton()
    {
        OpenPopup(PopupType.GoogleIndieFestival);
    }

    public void OnClickGPGSLeaderBoard()
    {
        MyGameCenterMgr.Instance.ShowLeaderBoardView();
    }

    public void OnClickGPGSAchievement()
    {
        MyGameCenterMgr.Instance.ShowAchievementView();
    }

    /// <summary>
    /// Toggles the leaderboard buttons based on whether they are shown now.
    /// </summary>
    public void OnClickLeaderBoard()
    {
        SetActiveGPGSButton(!_leaderBoardButton.activeSelf);
    }

    public void OnClickCartoon()
    {
        Fader.Instance.SetColor(Color.black);
        Fader.Instance.FadeIn(1.0f).LoadLevel("scCartoon");
    }

    public void OnClickExitOK()
    {
        Application.Quit();
    }

    public void OnClickExitCancel()
    {
        CloseCurrentPopup();
    }

    /// <summary>
    /// Switches language, then reloads the two restore button texts so they show the new language.
    /// </summary>
    public void OnClickLanguageButton(int idx)
    {
        _selectLanguageButtonCtrl.SelectLanguage(idx);

        _restorePurchasesMultiLang.Reload();
        _restoreDataMultiLang.Reload();
    }

    /// <summary>
    /// Exactly one of the two blood colour images is shown, chosen by the saved flag.
    /// </summary>
    public void SyncBloodEffect()
    {
        if(DataMgr.Instance.GetBloodEffectFlag())
        {
            _bloodRedImage.SetActive(true);
            _bloodBlackImage.SetActive(false);
        }
        else
        {
            _bloodRedImage.SetActive(false);
            _bloodBlackImage.SetActive(true);
        }
    }

    public void OnClickBloodTypeButton()
    {
        DataMgr.Instance.SetBloodEffectFlag(!DataMgr.Instance.GetBloodEffectFlag());
        SyncBloodEffect();
    }

    /// <summary>
    /// Maps the slider to 0.2..1.0 and snaps values above 0.99 to 1. For example, a slider at 0.99
    /// gives 0.992, which becomes 1 and shows 1 and 00.
    /// </summary>
    public void OnClickJoystickSensitivity()
    {
        float junValue = 0.2f + (0.80f * _joystickSensitivitySlider.value);
        if(junValue > 0.99)
        {
            junValue = 1f;
        }

        _joystickSensitivityNumberCtrl.SetNumber((int)junValue, (int)(junValue * 100f) % 100);

        DataMgr.Instance.SetJoystickSensitivity(junValue);
    }

    public void OnClickJoystickSize()
    {
        // Maps the slider to a joystick scale of 0.5..1.0 and previews it on the joystick image.
        float junValue = 0.5f + (0.5f * _joystickSizeSlider.value);
        DataMgr.Instance.SetJoystickScale(junValue);
        _joystickImage.transform.localScale = Vector3.one * junValue;
    }
    /// <summary>
    /// Removes itself after hiding the rank info text, so a later scale-up does not hide it.
    /// </summary>
    public void NoticeStoryModerRankInfoTextEnd()
    {
        _storyModeRankInfoTextMovingCtrl.DeleteNoticeScaleEnd(NoticeStoryModerRankInfoTextEnd);
        _storyModeRankInfoText.SetActive(false);
        
    }

    /// <summary>
    /// Toggles the rank info text; the hide handler is registered only for the scale-down.
    /// </summary>
    public void OnClickStoryModeRankInfoQuestion()
    {
        if (_storyModeRankInfoText.activeSelf)
        {
            _storyModeRankInfoTextMovingCtrl.AddNoticeScaleEnd(NoticeStoryModerRankInfoTextEnd);
            _storyModeRankInfoTextMovingCtrl.StartScale(0, 0, 0, 0);
        }
        else
        {
            _storyModeRankInfoTextMovingCtrl.StartScale(1, 0, 0, 0);
            _storyModeRankInfoText.SetActive(true);
        }
        
    }
}
