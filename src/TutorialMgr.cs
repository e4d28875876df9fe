/*
 * Runs tutorial steps one at a time from a table loaded at init and shows them through a
 * TutorialUI created from a prefab. Game code calls CheckStartInGame, which starts the first
 * uncompleted step that matches the level and start state. Touch and OK clicks end a step only
 * when they match its completion type. When the UI's close animation ends, NoticeUIClosed turns
 * the step off and looks for a follow-up step.
 */
using UnityEngine;

public class TutorialMgr : Singleton<TutorialMgr>
{
	public TutorialData[] _arrTutorialData;
	/// <summary>
	/// Index of the running step, or -1 when none is running; InProgress reads this.
	/// </summary>
	int _currentIdx = -1;

	bool _isInit = false;

	GameObject _uiObject = null;
	TutorialUI _tutorialUI = null;
	bool _nowPause = false;

	public static TutorialMgr Instance
	{
		get { return mInstance; }
		set { mInstance = value; }
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	public void InitTutorialMgr()
	{
		if (_isInit == false)
		{
			// Set before loading, so a repeat call cannot create a second UI.
			_isInit = true;
			LoadTutorialData();

			// The UI is parented to this manager; if the prefab fails to load, _tutorialUI stays
			// null.
			_uiObject = Instantiate((GameObject)Resources.Load("Prefab/TutorialUI"), this.transform);
			if (_uiObject == null)
			{
				Debug.Log(" tutorial UI not Find");
			}
			else
			{
				_tutorialUI = _uiObject.GetComponent<TutorialUI>();
				_tutorialUI.AddNoticeClosed(NoticeUIClosed);
			}
		}

	}

	public void LoadTutorialData()
	{
		ResourceTableData.LoadTutorialData(ref _arrTutorialData);
	}

	// 인게임 시작할떄 튜토리얼이 맞다면 시작
	public void CheckStartInGame(int levelIdx, TutorialData.StartState eState)
	{
		if (InProgress() == false)
		{
			// Steps are checked in table order, and the first uncompleted match wins.
			for (int i = 0; i < _arrTutorialData.Length; i++)
			{
				if (DataMgr.Instance.TutorialComplete(i) == false)
				{
					if (_arrTutorialData[i]._eSceneType == TutorialData.SceneType.InGame && _arrTutorialData[i]._nLevelIdx == levelIdx && _arrTutorialData[i]._eStartState == eState)
					{
						StartTutorial(i);
						break;
					}
				}
			}
		}
	}

	public void StartTutorial(int idx)
	{
		_currentIdx = idx;
		SetPause(_arrTutorialData[_currentIdx]._bGamePause);
		_uiObject.SetActive(true);
		// An _nAniIdx of -1 means the step has no animation, so the panel and OK button are
		// hidden.
		if (_arrTutorialData[_currentIdx]._nAniIdx > -1)
		{
			_tutorialUI.AddAnimation(_arrTutorialData[_currentIdx]._nAniIdx);
			_tutorialUI.SetActivePanel(true);
			_tutorialUI.SetActiveOkButton(true);
		}
		else
		{
			_tutorialUI.SetActivePanel(false);
			_tutorialUI.SetActiveAniCenter(false);
			_tutorialUI.SetActiveOkButton(false);
		}

		if (_arrTutorialData[_currentIdx]._bTouchGuide)
		{
			_tutorialUI.SetActiveTouchGuide(true);
		}
		else
		{
			_tutorialUI.SetActiveTouchGuide(false);
		}
	}



	public void NoticeUIClosed()
	{
		OffTutorial(true);
	}

	// OK버튼을 누르길 기다림.
	public bool WaitOkButton()
	{
		if (InProgress() == true)
		{
			if (_arrTutorialData[_currentIdx]._eCompleteType == TutorialData.CompleteType.OKButton)
			{
				return true;
			}
		}

		return false;
	}

	public void EndTutorial(TutorialData.CompleteType eType)
	{
		if (InProgress() == true)
		{
			if (_arrTutorialData[_currentIdx]._eCompleteType == eType)
			{
				// If StartClose returns false, the panel is hidden and no close animation runs, so
				// the step ends now. Otherwise NoticeUIClosed ends it when the animation finishes.
				if (_tutorialUI.StartClose() == false)
				{
					OffTutorial(true);
				}
			}
		}
	}

	public void OffTutorial(bool checkNext = false)
	{
		if (_currentIdx != -1)
		{
			int nOldIdx = _currentIdx;
			// The index is cleared before the follow-up check, so InProgress is false and
			// CheckStartInGame can start a new step.
			_currentIdx = -1;
			SetPause(false);
			_tutorialUI.OffAll();

			if (checkNext == true)
			{
				// The finished step's index is passed as the level index, so a follow-up entry's
				// _nLevelIdx names the step it follows.
				CheckStartInGame(nOldIdx, TutorialData.StartState.TutorialEnd);
			}
		}
	}

	public bool InProgress()
	{
		if (_currentIdx > -1)
			return true;

		return false;
	}

	public void SetPause(bool pause)
	{
		_nowPause = pause;
		// The pause state is also pushed to InGameMgr.instance, which must exist whenever a step
		// starts or ends.
		InGameMgr.instance.SetPause(_nowPause);
	}

	public bool Pause()
	{
		return _nowPause;
	}

	public void OnClickScreen()
	{
		EndTutorial(TutorialData.CompleteType.ScreenTouch);
	}

	public void OnClickOkButton()
	{
		EndTutorial(TutorialData.CompleteType.OKButton);
	}
}
