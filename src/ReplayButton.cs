/*
 * One replay entry in the scroll list, with two entries per level: even indexes hold the best
 * saved run and odd ones the newest. Reset shows the level, remaining and maximum arrows, clear
 * time and stars from the replay data. Entries with no stars are dimmed and ignore clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReplayButton : ButtonInScrollArea {
    private bool _isInit;
    public GameObject _levelNumber;
    private MyNumber _levelNumberMgr;
    public GameObject _bestObject;
    public GameObject _restArrowNumber;
    private MyNumber _restArrowNumberMgr;
    public GameObject _maxArrowNumber;
    private MyNumber _maxArrowNumberMgr;
    public GameObject _minNumber;
    private MyNumber _minNumberMgr;
    public GameObject _secNumber;
    private MyNumber _secNumberMgr;
    public GameObject _unActiveObject;
    public GameObject[] _starArr = new GameObject[3];
    // Use this for initialization

    private void Awake()
    {
        Init();
    }

    void Start () {		
	}
	
	// Update is called once per frame
	void Update () {		
	}

    private void Init()
    {
        if (_isInit == false)
        {
            _isInit = true;
            _levelNumberMgr = _levelNumber.GetComponent<MyNumber>();
            _restArrowNumberMgr = _restArrowNumber.GetComponent<MyNumber>();
            _maxArrowNumberMgr = _maxArrowNumber.GetComponent<MyNumber>();
            _minNumberMgr = _minNumber.GetComponent<MyNumber>();
            _secNumberMgr = _secNumber.GetComponent<MyNumber>();
        }
    }
    public override void Reset(int idx)
    {
        // Init is guarded, so calling it here only makes sure the number components are cached.
        Init();

        _buttonIdx = idx;

        // Example: index 5 is level (5 / 2) + 1 = 3 and is odd, so it shows the newest run without
        // the best marker.
        _levelNumberMgr.SetNumber((idx / 2) + 1);
        if(idx % 2 == 0)
        {
            _bestObject.SetActive(true);
        }
        else
        {
            _bestObject.SetActive(false);
        }

        ReplayDataMgr.ReplayDataInfo dataInfo = DataMgr.Instance._replayDataMgr.GetReplayDataInfoWithRealIdx(idx);

        _restArrowNumberMgr.SetNumber(dataInfo.haveArrow);
        _maxArrowNumberMgr.SetNumber(dataInfo.maxArrow);

        // For a clear time of 125.5, minutes are 2 and seconds 5.5, which is passed on as 5 and 50
        // hundredths.
        int min = (int)(dataInfo.clearTime / 60);
        _minNumberMgr.SetNumber(min);

        float sec = (float)dataInfo.clearTime % 60;
        _secNumberMgr.SetNumber((int)sec, ((int)(sec * 100) % 100));
        // Stars beyond starCount are hidden; with starCount 2 the first two show and the third
        // hides.
        for(int i = 0; i < _starArr.Length; ++i)
        {
            if(i < dataInfo.starCount)
            {
                _starArr[i].SetActive(true);
            }
            else
            {
                _starArr[i].SetActive(false);
            }
        }
        if (dataInfo.starCount == 0)
        {
            _unActiveObject.SetActive(true);
        }
        else
        {
            _unActiveObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the game at zero-based level _buttonIdx / 2 in replay mode, using the Best save for
    /// even entries and New for odd ones; index 5 passes 2, the level shown as 3.
    /// </summary>
    public void OnClickButton()
    {
        if (_unActiveObject.activeSelf == false)
        {
            if(_buttonIdx % 2 == 0)
            {
                MainMenuMgr.instance.GoInGame(_buttonIdx / 2, true, ReplayDataMgr.SaveType.Best);
            }
            else
            {
                MainMenuMgr.instance.GoInGame(_buttonIdx / 2, true, ReplayDataMgr.SaveType.New);
            }
        }
    }
}
