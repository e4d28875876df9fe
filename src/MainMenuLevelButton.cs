/*
 * A level-select button in a horizontally scrolling menu shows one level's number, lock state,
 * stars, special-monster head icon and arrow and time records, and scales and fades itself by its
 * distance from the panel's center. Reset or SetLevelNumber stores the level and fills the display
 * through ResetInfo. If Awake has not yet cached the components, the pending _reset flag makes
 * Update apply the level later. Each frame Update finds the button's x relative to the panel
 * center and passes it to UpdateScreenPosEffect. A click focuses the level, and a click on the
 * already focused level starts the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuLevelButton : ButtonInScrollArea
{
	private bool _init					= false;
	/// <summary>
	/// Set by SetLevelNumber and cleared only by ResetInfo once _init is true, so a level assigned
	/// before Awake still gets displayed on a later Update.
	/// </summary>
	private bool _reset					= false;
	/// <summary>
	/// True once the out-of-center look has been applied, so that branch runs once per exit from
	/// the center band instead of every frame.
	/// </summary>
	private bool _outCenter				= false;

	private int _levelNumber			= 0;
	
	public GameObject _numberObject;
	public Image _lockIcon;

	private MyNumber _numberManager;

	private RectTransform _rectRT;

	private LevelButtonScrollPanel _scrollPanelCtl;
	
	// record
	public GameObject _recordObject;
	private RectTransform _recordObjectRectRT;
	/// <summary>
	/// Captured in Awake. The center effect interpolates the record object from these values toward
	/// zero.
	/// </summary>
	private Vector3 _recordObjectStartPos;
	private Vector3 _recordObjectStartScale;
	public Image _arrowRecordNew;
	public GameObject _arrowRecordNumber;
	private MyNumber _arrowRecordNumberMgr;
	
	public GameObject _arrowMaxNumber;
	private MyNumber _arrowMaxNumberMgr;

	public Image _timeRecordNew;
	public GameObject _timeRecordMinNumber;
	private MyNumber _timeRecordMinNumberMgr;
	public GameObject _timeRecordSecNumber;
	private MyNumber _timeRecordSecNumberMgr;

	public GameObject _button;
	private Image _buttonImg;

	public GameObject[] _starArr = new GameObject[3];
	
	// sp monster
	public GameObject _headIconCtrl;
	private IconListCtrl _headIconList;
	public GameObject _headIcon;
	private Image _headIconImage;
	
	public enum PositionInScreen
	{
		Left = 0,
		In,
		Right,
	}
	
	// Use this for initialization
	void Awake () 
	{
		_numberManager = _numberObject.GetComponent<MyNumber>();

		_arrowRecordNumberMgr = _arrowRecordNumber.GetComponent<MyNumber>();
		_arrowMaxNumberMgr = _arrowMaxNumber.GetComponent<MyNumber>();
		_recordObjectRectRT = _recordObject.GetComponent<RectTransform>();
		_recordObjectStartPos = _recordObjectRectRT.anchoredPosition3D;
		_recordObjectStartScale = _recordObjectRectRT.localScale;

		_timeRecordMinNumberMgr = _timeRecordMinNumber.GetComponent<MyNumber>();
		_timeRecordSecNumberMgr = _timeRecordSecNumber.GetComponent<MyNumber>();

		_rectRT = this.GetComponent<RectTransform>();

		_buttonImg = _button.GetComponent<Image>();

		_headIconList = _headIconCtrl.GetComponent<IconListCtrl>();
		_headIconImage = _headIcon.GetComponent<Image>();
		
		_init = true;
	}
	
	// Use this for initialization
	void Start () 
	{
	}

	public override void Reset(int idx)
	{
		_buttonIdx = idx;

		SetLevelNumber(_buttonIdx);
	}

	public override void UpdatePositionFromScreenCenter (float offset)
	{
		UpdateScreenPosEffect(offset);
	}
	
	private void ResetInfo()
	{
		if(_init)
		{
			// head icon sp
			int headIconNum = DataMgr.Instance.GetStageNewMobType(_levelNumber);
			
			if(headIconNum != 0)
			{
				_headIconCtrl.SetActive(true);
				_headIconImage.sprite = _headIconList.GetIconSprite(headIconNum);
			}
			else
			{
				_headIconCtrl.SetActive(false);
			}
			
			if(_levelNumber+1 != _numberManager.GetNumber())
			{
				_numberManager.SetNumber(_levelNumber+1);
			}
			
			_recordObject.SetActive(false);

			// A level is locked when it lies beyond the one after the last cleared level. For
			// example, with a last clear of 4, levels up to 5 are open and 6 is locked.
			if(_levelNumber > DataMgr.Instance.GetLastClearLevel()+1)
			{
				_lockIcon.enabled = true;
				SetActiveStar(0);
			}
			else
			{
				SetActiveStar(DataMgr.Instance.GetStageStarCount(_levelNumber));
				
				_lockIcon.enabled = false;

				// The next playable level has no clear yet, so every record counter shows zero.
				if(_levelNumber == DataMgr.Instance.GetLastClearLevel()+1)
				{ // new stage
					// new clear record arrow
					_arrowRecordNumberMgr.SetNumber(0);
					// maxarrow count
					_arrowMaxNumberMgr.SetNumber(0);
					// new clear record time
					_timeRecordMinNumberMgr.SetNumber(0);
					_timeRecordSecNumberMgr.SetNumber(0);
				}
				else
				{
					// new clear record arrow
					_arrowRecordNumberMgr.SetNumber(DataMgr.Instance.GetMaxArrowCountInLevel(_levelNumber)-DataMgr.Instance.GetUseArrow(_levelNumber));
					// maxarrow count
					_arrowMaxNumberMgr.SetNumber(DataMgr.Instance.GetMaxArrowCountInLevel(_levelNumber));

					// new clear record time
					float time = DataMgr.Instance.GetClearTime(_levelNumber);
					// The cast binds before the division. For a time of 125.37, (int)125 / 60
					// gives 2 minutes, and sec is about 5.37, shown as 5 seconds plus two
					// hundredths digits.
					int min = (int)time/60;
					_timeRecordMinNumberMgr.SetNumber(min);
					float sec = time%60;
					_timeRecordSecNumberMgr.SetNumber((int)sec, (int)(sec*100)%100);
				}
			}
			
			_reset = false;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(_reset && _init)
		{
			ResetInfo();
		}

		if(_scrollPanelCtl != null)
		{
			// Adding the panel's scroll offset turns the button's local x into an x relative to
			// the panel center.
			float screenXPos = GetRectTrX() + _scrollPanelCtl.GetRectTr().anchoredPosition3D.x;
			UpdateScreenPosEffect(screenXPos);
		}
	}

	public void UpdateScreenPosEffect(float screenXPos)
	{
		// Inside half a button width of center, effectValue runs from 0 at the center to 1 at the
		// band edge before reshaping. For a reshaped value of 0, alpha is 1 and scale 1.3; for 1,
		// alpha is 0.3 and scale 1, matching the out-of-center values below.
		if(screenXPos >= -GetWidth()*0.5f && screenXPos <=  GetWidth()*0.5f)
		{
			_outCenter = false;

			float effectValue = Mathf.Abs(screenXPos/(GetWidth()*0.5f));
			effectValue = MyUtil.GetSignPatternValue(effectValue);

			_buttonImg.color = new Color(1f, 1f, 1f, 1f - 0.7f*effectValue);
			
			float scale = 1f + (0.3f - 0.3f*effectValue);
			_rectRT.localScale = new Vector3(scale, scale, 1);
			
			
			if(_levelNumber <= DataMgr.Instance.GetLastClearLevel()+1)
			{
				_recordObject.SetActive(true);
				// record object move and scale down
				_recordObjectRectRT.anchoredPosition3D = new Vector3(_recordObjectStartPos.x*(1f-effectValue), _recordObjectStartPos.y*(1f-effectValue), _recordObjectStartPos.z);
				// Position and scale shrink together, so the record object collapses toward its
				// anchor as the button leaves center.
				_recordObjectRectRT.localScale = new Vector3(_recordObjectStartScale.x*(1f-effectValue), _recordObjectStartScale.y*(1f-effectValue), 1f);
			}
		}
		else if(_outCenter == false)
		{
			_outCenter = true;

			_rectRT.localScale = new Vector3(1, 1, 1);

			_recordObjectRectRT.anchoredPosition3D = new Vector3(0, 0, _recordObjectStartPos.z);
			
			_buttonImg.color = new Color(1f, 1f, 1f, 0.3f);
			
			if(_levelNumber <= DataMgr.Instance.GetLastClearLevel()+1)
			{
				_recordObject.SetActive(false);
			}
		}
	}

	public void SetActiveStar(int starCount)
	{
		// The first starCount entries are shown. A count at or above the array length shows all of
		// them, and zero or less shows none.
		for(int i=0; i<_starArr.Length; ++i)
		{
			if(i<starCount)
			{
				_starArr[i].SetActive(true);
			}
			else
			{
				_starArr[i].SetActive(false);
			}
		}
	}
	
	public PositionInScreen GetPositionInScreen()
	{
		if(_scrollPanelCtl != null)
		{
			// Left means the button's right edge, in panel coordinates, is past the panel's left
			// edge; Right mirrors this. Without a panel the result is In.
			if(GetRectTrX()+GetWidth()*0.5f+_scrollPanelCtl.GetRectTr().anchoredPosition3D.x < _scrollPanelCtl.GetRectTr().rect.width*-0.5f)
			{
				return PositionInScreen.Left;
			}
			else if(GetRectTrX()-GetWidth()*0.5f+_scrollPanelCtl.GetRectTr().anchoredPosition3D.x > _scrollPanelCtl.GetRectTr().rect.width*0.5f)
			{
				return PositionInScreen.Right;
			}
		}
		
		return PositionInScreen.In;
	}
	
	public float GetRectTrX()
	{
		return _rectRT.anchoredPosition3D.x;
	}
	
	public float GetWidth()
	{
		return _rectRT.rect.width;
	}
	
	public void SetRectTrPos(float x, float y)
	{
		_rectRT.anchoredPosition3D = new Vector3(x, y, 0);
	}
	
	public void SetScrollPanel(LevelButtonScrollPanel scrollPanel)
	{
		_scrollPanelCtl = scrollPanel;
	}
	
	public void SetLevelNumber(int number)
	{
		_reset = true;
		_levelNumber = number;
		
		ResetInfo();
	}
	
	public int GetLevelNumber()
	{
		return _levelNumber;
	}
	
	public void OnClickButton()
	{
		if(_scrollPanelCtl != null)
		{
			// Clicks are ignored while the panel is still scrolling.
			if(_scrollPanelCtl.NowScrollMoving() == false)
			{
				SoundMgr.Instance.PlayFX(SoundDefine.FX.BUTTON_EFFECT, 1f);
				
				if(_scrollPanelCtl.GetFocusedLevel() == _levelNumber)
				{ // go game
					MainMenuMgr.instance.GoInGame(_levelNumber, false, ReplayDataMgr.SaveType.New);
				}
				else
				{
					_scrollPanelCtl.SetFocuseLevel(_levelNumber);
				}
			}
		}
	}
}
