/*
 * Shows one tutorial step: a panel, an OK button, a touch guide and an animation built from a
 * prefab list. Closing animates three values over 0.5 s with the MyUtil time-ratio helpers: the
 * panel alpha, the animation center's height and the OK button's height. Update applies the new
 * values each frame and calls the closed callbacks when the center animation ends. OffAll hides
 * everything and restores the alpha and positions captured in Awake, so the next step starts from
 * the original layout. Clicks are forwarded to TutorialMgr.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialUI : MonoBehaviour
{
	public GameObject _panel = null;
	Image _panelImg = null;
	RectTransform _panelRT = null;
	/// <summary>
	/// Starting alpha, captured in Awake and restored by OffAll after a close fade.
	/// </summary>
	float _panelFirstAlpha = 0f;


	public GameObject _okButton = null;
	RectTransform _okButtonRT = null;
	float _okButtonFirstY = 0f;

	public GameObject _touchGuide = null;

	public GameObject _tutorialAniCenter = null;
	public GameObject[] _tutorialAniPrefabList = null;
	RectTransform _aniCenterRT = null;
	float _aniCenterFirstY = 0f;
	int _currentAniIdx = -1;
	GameObject _currentAniObject = null;

	/// <summary>
	/// Close animation state for the center height, the panel alpha and the OK button height.
	/// </summary>
	MyUtil.ChangeValueWithTimeRatioInfo _closeAniInfo_Center = new MyUtil.ChangeValueWithTimeRatioInfo();
	MyUtil.ChangeValueWithTimeRatioInfo _closeAniInfo_Panel = new MyUtil.ChangeValueWithTimeRatioInfo();
	MyUtil.ChangeValueWithTimeRatioInfo _closeAniInfo_OkButton = new MyUtil.ChangeValueWithTimeRatioInfo();
	/// <summary>
	/// A single duration shared by all three close animations.
	/// </summary>
	private static float _closeTime = 0.5f;

	public delegate void NoticeClosed();
	NoticeClosed _NoticeClosed;

	void Awake()
	{
		_panelImg = _panel.GetComponent<Image>();
		_panelFirstAlpha = _panelImg.color.a;
		_panelRT = _panel.GetComponent<RectTransform>();

		_okButtonRT = _okButton.GetComponent<RectTransform>();
		_okButtonFirstY = _okButtonRT.anchoredPosition3D.y;

		_aniCenterRT = _tutorialAniCenter.GetComponent<RectTransform>();
		_aniCenterFirstY = _aniCenterRT.anchoredPosition3D.y;
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// Only the center value is checked; all three start together with the same timing, so the
		// center flag stands for the whole close.
		if (_closeAniInfo_Center._isChanging == true)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _closeAniInfo_Center, Time.deltaTime, true);
			MyUtil.UpdateValueWithTimeRatio(ref _closeAniInfo_Panel, Time.deltaTime, true);
			MyUtil.UpdateValueWithTimeRatio(ref _closeAniInfo_OkButton, Time.deltaTime, true);

			_panelImg.color = new Color(_panelImg.color.r, _panelImg.color.g, _panelImg.color.b, _closeAniInfo_Panel._currentV);
			_aniCenterRT.anchoredPosition3D = new Vector3(_aniCenterRT.anchoredPosition3D.x, _closeAniInfo_Center._currentV, _aniCenterRT.anchoredPosition3D.z);
			_okButtonRT.anchoredPosition3D = new Vector3(_okButtonRT.anchoredPosition3D.x, _closeAniInfo_OkButton._currentV, _okButtonRT.anchoredPosition3D.z);
			// The callback fires once, on the frame the center animation stops.
			if (_closeAniInfo_Center._isChanging == false)
			{
				if (_NoticeClosed != null)
					_NoticeClosed();
			}
		}
	}

	public bool StartClose()
	{
		// Returns false when the panel is hidden, meaning no animation was started and the caller
		// must close the step itself.
		if (_panel.activeSelf == true)
		{
			// Targets: the center moves to half the panel height plus 50, and the OK button to the
			// negative of that. For example, a panel height of 800 gives targets of 450 and -450.
			MyUtil.InitValueWithTimeRatio(ref _closeAniInfo_Center, _aniCenterRT.anchoredPosition3D.y, _panelRT.rect.height * 0.5f + 50f, _closeTime, 0f, -0.1f, 0.4f);
			MyUtil.InitValueWithTimeRatio(ref _closeAniInfo_Panel, _panelImg.color.a, 0f, _closeTime, 0f, -0.1f, 0.4f);
			MyUtil.InitValueWithTimeRatio(ref _closeAniInfo_OkButton, _okButtonRT.anchoredPosition3D.y, -(_panelRT.rect.height * 0.5f + 50f), _closeTime, 0f, -0.1f, 0.4f);
			return true;
		}
		return false;
	}

	public void AddNoticeClosed(NoticeClosed func)
	{
		_NoticeClosed += func;
	}

	public void ActiveUI(bool active)
	{
		if (active == true)
		{
			// Clears any unfinished close animation so that it doesn't resume when the UI is shown
			// again.
			_closeAniInfo_Center._isChanging = false;
			_closeAniInfo_Panel._isChanging = false;
			_closeAniInfo_OkButton._isChanging = false;
		}

		this.gameObject.SetActive(active);
	}

	public void OffAll()
	{
		ActiveUI(false);
		SetActiveAniCenter(false);
		SetActivePanel(false);
		SetActiveOkButton(false);
		SetActiveTouchGuide(false);

		// Resets the alpha and positions that the close animation changed.
		_panelImg.color = new Color(_panelImg.color.r, _panelImg.color.g, _panelImg.color.b, _panelFirstAlpha);
		_aniCenterRT.anchoredPosition3D = new Vector3(_aniCenterRT.anchoredPosition3D.x, _aniCenterFirstY, _aniCenterRT.anchoredPosition3D.z);
		_okButtonRT.anchoredPosition3D = new Vector3(_okButtonRT.anchoredPosition3D.x, _okButtonFirstY, _okButtonRT.anchoredPosition3D.z);
	}

	public void SetActiveAniCenter(bool active)
	{
		_tutorialAniCenter.SetActive(active);
		// Also shows or hides the animation object instantiated under the center.
		if (_currentAniIdx != -1 && _currentAniObject != null)
		{
			_currentAniObject.SetActive(active);
		}
	}

	public void SetActivePanel(bool active)
	{
		_panel.SetActive(active);
	}

	public void SetActiveOkButton(bool active)
	{
		_okButton.SetActive(active);
	}

	public void SetActiveTouchGuide(bool active)
	{
		_touchGuide.SetActive(active);
	}

	public void AddAnimation(int aniPrefabIdx)
	{
		// The same index reuses the existing object; a different index destroys the old one and
		// instantiates the new prefab under the center.
		if (_currentAniIdx != aniPrefabIdx)
		{
			_currentAniIdx = aniPrefabIdx;
			if (_currentAniObject != null)
			{
				_currentAniObject.SetActive(false);
				Destroy(_currentAniObject);
			}

			_currentAniObject = Instantiate(_tutorialAniPrefabList[aniPrefabIdx], _tutorialAniCenter.transform);
		}

		SetActiveAniCenter(true);
	}

	public void OnClickScreen()
	{
		TutorialMgr.Instance.OnClickScreen();
	}

	public void OnClickOkButton()
	{
		TutorialMgr.Instance.OnClickOkButton();
		// Queues effect ID 0 after forwarding the click.
		SoundMgr.Instance.PlayFX(0);
	}
}
