/*
 * Fills one reused row of a rank list: rank number, the score for that rank in defence or story
 * mode, the rank's medal icon, and emphasis for the player's own rank.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeRankListIconCtrl : ButtonInScrollArea {
    private bool _isInit;
    public GameObject _rankIconListPrefab;
    private IconListCtrl _rankIconListCtrl;
    public GameObject _rankNumberObject;
    private MyNumber _rankNumber;
    public GameObject _rankScoreObject;
    private MyNumber _rankScoreNumber;
    public GameObject _iconObject;
    private Image _iconImg;

    public GameObject _iconSpecialObject;

    public InGameMgr.InGameMode _modeType = InGameMgr.InGameMode.Defence;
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
        if(_isInit == false)
        {
            _rankIconListCtrl = _rankIconListPrefab.GetComponent<IconListCtrl>();
            _rankNumber = _rankNumberObject.GetComponent<MyNumber>();
            _rankScoreNumber = _rankScoreObject.GetComponent<MyNumber>();
            _iconImg = _iconObject.GetComponent<Image>();
            _iconSpecialObject.SetActive(false);
            _isInit = true;
        }
    }
    /// <summary>
    /// Entry indexes start at 0 while ranks start at 1, so entry 0 shows rank 1 and icon 1.
    /// </summary>
    public override void Reset(int idx)
    {
        int rankIdx = idx + 1;
        int playerMaxRank = 0;
        _rankNumber.SetNumber(rankIdx);
        if(_modeType == InGameMgr.InGameMode.Defence)
        {
            _rankScoreNumber.SetNumber(DataMgr.Instance.GetDefenceRankScore(rankIdx));
            playerMaxRank = DataMgr.Instance.GetDefenceRank();
        }
        else
        {
            _rankScoreNumber.SetNumber(DataMgr.Instance.GetStoryRankScore(rankIdx));
            playerMaxRank = DataMgr.Instance.GetStoryRank();
        }
        _iconImg.sprite = _rankIconListCtrl.GetIconSprite(rankIdx);

        // The extra decoration appears only on the rank matching the last icon index, e.g. rank 9
        // when there are 10 icons.
        if(rankIdx == _rankIconListCtrl.IconCount() - 1)
        {
            _iconSpecialObject.SetActive(true);
        }
        else
        {
            _iconSpecialObject.SetActive(false);
        }

        // The player's rank in the chosen mode is drawn at 1.2 times normal size; other rows are
        // set back to 1 because rows are reused.
        if(playerMaxRank == rankIdx)
        {
            this.gameObject.transform.localScale = Vector3.one * 1.2f;
        }
        else
        {
            this.gameObject.transform.localScale = Vector3.one;
        }
    }
}
