/*
 * Runs the title scene. Start initializes the shared managers, preloads the PreLoad resources and
 * warms up shaders. Update shows the touch prompt once data has loaded. A touch opens the
 * blood-effect choice popup on the first run, or else starts the logo animation and the scene
 * change. Popups grow and shrink through UIMovingCtrl, and callbacks registered with
 * AddNoticeScaleEnd finish each close after the shrink ends. The Escape key toggles an exit
 * confirmation popup.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.iOS;

public class TitleMgr : MonoBehaviour
{
	public GameObject _touchScreen;
	public ShaderVariantCollection[] _shaderList;

	public GameObject _titleLogo;
	UIMovingCtrl _titleLogoCtrl;

	public GameObject _exitPopup;
	public GameObject _exitPopupBG;
	UIMovingCtrl _exitPopupCtrl;

	public GameObject _selectBloodEffectPopup;
	UIMovingCtrl _selectBloodEffectPopupCtrl;

	public GameObject _selectBllodEffectRedCheck;
	UIMovingCtrl _redCheckCtrl;
	public GameObject _selectBllodEffectBlackCheck;
	UIMovingCtrl _blackCheckCtrl;

	public GameObject _redBlood;
	UIMovingCtrl _redBloodCtrl;
	public GameObject _redBloodBack;
	UIMovingCtrl _redBloodBackCtrl;

	public GameObject _blackBlood;
	UIMovingCtrl _blackBloodCtrl;

	public GameObject _InAppManagerPrefab;
	public GameObject _PlayFabManagerPrefab;

	bool _goTouch = false;

	void Awake()
	{
		// The sleep timeout is a global setting, so it stays in effect after the scene changes.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		_titleLogoCtrl = _titleLogo.GetComponent<UIMovingCtrl>();

		_exitPopupCtrl = _exitPopupBG.GetComponent<UIMovingCtrl>();

		_selectBloodEffectPopupCtrl = _selectBloodEffectPopup.GetComponent<UIMovingCtrl>();

		_redCheckCtrl = _selectBllodEffectRedCheck.GetComponent<UIMovingCtrl>();
		_blackCheckCtrl = _selectBllodEffectBlackCheck.GetComponent<UIMovingCtrl>();

		_redBloodCtrl = _redBlood.GetComponent<UIMovingCtrl>();
		_redBloodBackCtrl = _redBloodBack.GetComponent<UIMovingCtrl>();
		_blackBloodCtrl = _blackBlood.GetComponent<UIMovingCtrl>();

		// Both popups start hidden; only their open methods show them.
		_exitPopup.SetActive(false);
		_selectBloodEffectPopup.SetActive(false);


		_goTouch = false;
	}

	// Use this for initialization
	void Start()
	{
		Debug.Log("[lastArrows] TitleMGR Start ------------------");
		_exitPopup.SetActive(false);
	
		// The SoundMgr and TutorialMgr init calls are guarded, so later repeat calls do no extra
		// work.
		MyTime.Instance.InitMyTime();
		DataMgr.Instance.InitDataMgr();
		SoundMgr.Instance.InitSoundMgr();
		TutorialMgr.Instance.InitTutorialMgr();
		MyGameCenterMgr.Instance.InitMyGameCenterMgr();
		PluginMgr.Instance.InitPluginMgr();
		Fader.Instance.SetColor(Color.black);
		// The in-app manager instance is kept across scene loads.
		DontDestroyOnLoad(Instantiate(_InAppManagerPrefab));

		Debug.Log("[lastArrows] MyMGR complete Start ------------------");
		// The returned assets are discarded; the call is made for its loading side effect at title
		// time.
		Resources.LoadAll("PreLoad");
		Debug.Log("[lastArrows] PreLoad ------------------");
		// Prewarms the shader variants in each collection here rather than during play.
		for (int i = 0; i < _shaderList.Length; i++)
		{
			_shaderList[i].WarmUp();
			Debug.Log("shader WarmUp i = " + i + ", count = " + _shaderList[i].shaderCount);
		}

		Debug.Log("[lastArrows] shader WarmUp end ------------------");
		MyGameCenterMgr.Instance.FirstSetGameCenter();
		Debug.Log("[lastArrows] Gamecenter end ------------------");
	}
	// Update is called once per frame
	void Update()
	{
		// The prompt appears once: only with no blood popup shown, data loaded and no touch taken
		// yet, and Login is called at that moment.
		if (_touchScreen.activeSelf == false && _selectBloodEffectPopup.activeSelf == false && DataMgr.Instance.IsLoaded() == true && _goTouch == false)
		{
			MyGameCenterMgr.Instance.Login();
			_touchScreen.SetActive(true);
		}

		UpdateAndroidBackButton();
	}

	private void UpdateAndroidBackButton()
	{
		// In Unity the Android back key arrives as Escape; each press toggles the exit popup.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (_exitPopup.activeSelf == true)
			{
				SetActiveExitPopup(false);
			}
			else
			{
				SetActiveExitPopup(true);
			}
		}
	}

	public void StartSelectBloodEffectPopoup()
	{
		// The popup is set to scale 0 before it is shown, so it grows from nothing instead of
		// appearing at full size.
		_selectBloodEffectPopupCtrl.SetScale(0);
		_selectBloodEffectPopupCtrl.StartScale(1, 0, 0.05f, 0.75f);
		_selectBloodEffectPopup.SetActive(true);
		SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT);
	}

	public void NoticeSelectBloodEffectPopupEnd()
	{
		GoNextScene();
	}

	public void CloseSelectBloodEffectPopup()
	{
		// The scene change waits until the shrink to 0 ends, when this callback calls GoNextScene.
		_selectBloodEffectPopupCtrl.AddNoticeScaleEnd(NoticeSelectBloodEffectPopupEnd);
		_selectBloodEffectPopupCtrl.StartScale(0, 0, -0.05f, 0.3f);
		SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT);
	}


	public void NoticeExitPopupEnd()
	{
		// The callback removes itself, so later opens and closes of the popup don't stack
		// handlers.
		_exitPopupCtrl.DeleteNoticeScaleEnd(NoticeExitPopupEnd);
		_exitPopup.SetActive(false);
	}

	public void SetActiveExitPopup(bool active)
	{
		if (active == true)
		{
			_exitPopupCtrl.SetScale(0);
			_exitPopupCtrl.StartScale(1, 0, 0.05f, 0.75f);
			_exitPopup.SetActive(true);
		}
		else
		{
			// The popup is deactivated only after the shrink finishes, in NoticeExitPopupEnd.
			_exitPopupCtrl.AddNoticeScaleEnd(NoticeExitPopupEnd);
			_exitPopupCtrl.StartScale(0, 0, -0.05f, 0.3f);
		}
		SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT);
	}

	public void StartShootLogo()
	{
		// The logo moves while its scale is set to 0, and the coroutine restores it after 0.5 s.
		_titleLogoCtrl.StartMove(1, 0.0f, -0.09f, 0.5f);
		_titleLogoCtrl.StartScale(0, 0.0f, 0f, 0f);
		SoundMgr.Instance.PlayFX(10001);
        StartCoroutine(PlayShootLogoSound());
    }

	IEnumerator PlayShootLogoSound()
	{
        yield return new WaitForSeconds(0.5f);
		_titleLogoCtrl.StartScale(1, 0.0f, 0f, 0f);
		// StopFX acts at once, while PlayFX only queues; effect 10002 starts on the next Update.
		SoundMgr.Instance.StopFX(10001);
		SoundMgr.Instance.PlayFX(10002);
    }

	public void GoNextScene()
	{
		StartShootLogo();
		Fader.Instance.SetColor(Color.black);
		// After a 0.8 s pause and a 1 s fade, a first run goes to scCartoon and later runs go to
		// scMainMenu.
		if (DataMgr.Instance.GetIsFirstRun() == true)
			Fader.Instance.Pause(0.8f).FadeIn(1.0f).LoadLevel("scCartoon");
		else
			Fader.Instance.Pause(0.8f).FadeIn(1.0f).LoadLevel("scMainMenu");

	}

	// 버튼 클릭
	public void OnClickExitOK()
	{
		Application.Quit();
	}

	// 버튼 클릭
	public void OnClickExitCancel()
	{
		SetActiveExitPopup(false);
	}
	public void OnTouchScreen()
	{
		// Touches are ignored until data has loaded and the prompt is visible. Setting _goTouch
		// keeps Update from showing the prompt again.
		if (_touchScreen.activeSelf == true && DataMgr.Instance.IsLoaded() == true)
		{
			if (DataMgr.Instance.GetIsFirstRun() == true)
			{
				_touchScreen.SetActive(false);
				StartSelectBloodEffectPopoup();
			}
			else
			{
				_touchScreen.SetActive(false);
				GoNextScene();
			}
			SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT);
			_goTouch = true;
		}

	}

	public void OnClickBlookEffectRed()
	{
		// The old flag decides whether the black check mark shrinks: this happens only when
		// switching from black to red.
		bool bOldFlag = DataMgr.Instance.GetBloodEffectFlag();
		DataMgr.Instance.SetBloodEffectFlag(true);

		_redCheckCtrl.SetScale(0);
		_redCheckCtrl.StartScale(1, 0, 0.2f, 0.8f);
		_redBloodCtrl.SetScale(0);
		_redBloodCtrl.StartScale(1, 0, 0.8f, 0.6f);
		_redBloodBackCtrl.SetScale(0);
		_redBloodBackCtrl.StartScale(1, 0, 0.8f, 0.6f);

		if (bOldFlag == false)
		{
			_blackCheckCtrl.StartScale(0, 0, 0, 0);
		}
		SoundMgr.Instance.PlayFX(10003);
	}

	public void OnClickBloodEffectBlack()
	{
		bool bOldFlag = DataMgr.Instance.GetBloodEffectFlag();
		DataMgr.Instance.SetBloodEffectFlag(false);

		_blackCheckCtrl.SetScale(0);
		_blackCheckCtrl.StartScale(1, 0, 0.2f, 0.8f);
		_blackBloodCtrl.SetScale(0);
		_blackBloodCtrl.StartScale(1, 0, 0.8f, 0.6f);
		_selectBllodEffectBlackCheck.SetActive(true);

		// The red check mark shrinks only when the previous choice was red.
		if (bOldFlag == true)
		{
			_redCheckCtrl.StartScale(0, 0, 0, 0);
		}
		SoundMgr.Instance.PlayFX(10003);
	}

	public void OnClickBloodEffectClose()
	{
		// The option is saved before the popup closes; the close then leads to GoNextScene.
		DataMgr.Instance.SaveOption();
		CloseSelectBloodEffectPopup();
	}
}
