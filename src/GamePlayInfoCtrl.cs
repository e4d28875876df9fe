/*
 * Fills the main-menu progress panel for the defence and story modes from the values
 * DataMgr.Instance holds. Awake caches the Text, Image and medal components behind the inspector
 * objects, and Start calls ResetInfo once; ResetInfo is public, so the panel can be refreshed
 * again later. For each mode, ResetInfo picks exactly one display state, toggles the matching
 * objects and asks GetInfoString for the message. GetInfoString fills a localized template from
 * the language manager with a computed number. Every caller then applies the language manager's
 * current font, so the text renders in the active language.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


public class GamePlayInfoCtrl : MonoBehaviour
{
    public GameObject _defenceBestScoreNumberObj;
    /// <summary>
    /// Digit display for the defence best score, written through SetNumber with the score at index
    /// 0.
    /// </summary>
    private MyNumber _defenceBestScoreNumberCtrl;

    public GameObject _defenceModeActivate;     // 수비 모드 개방 조건을 표시하는 물체
    public GameObject _defenceModeActivateText;     // 수비 모드 개방 조건을 표시하는 텍스트
    private Text _defenceModeActivateTextCtrl;

    /// <summary>
    /// Hidden while defence is locked or has no score yet; shown once there is a score, with the
    /// next medal to aim for or the top medal.
    /// </summary>
    public GameObject _defenceNextMedalCenter;  // 수비 모드 메달 정보 허브 프리팹
    public GameObject _defenceNextMedal;        // 수비 모드에서 다음에 얻을 수 있는 메달
    private ModeMedalCtrl _defenceMedalCtrl;
    public GameObject _defenceNextMedalText;    // 수비 모드에서 다음에 얻을 수 있는 메달에 대한 설명
    private Text _defenceNextMedalTextCtrl;
    public GameObject _defenceHighestMedalText;    // 수비 모드에서 얻을 수 있는 최고 레벨 메달을 얻었다는 설명

    public GameObject _storyNextSkill;      // 스토리 모드에서 다음에 얻을 수 있는 스킬
    private Image _storyNextSkillBGImg;
    public GameObject _storyNextSkillIcon;      
    private Image _storyNextSkillIconImg;
    public GameObject _storyNextSkillText;  // 다음에 얻을 수 있는 스킬에 대한 설명
    private Text _storyNextSkillTextCtrl;
    public GameObject _storyNextSkillLevelUp;   // 다음에 얻을 수 있는 스킬 혹은 강화가 2배로 강화되는 것을 보이는 그림

    public GameObject _storyStarInfo;   // 스토리 모드에서 얻은 별을 표시하는 오브젝트
    public GameObject _storyStarText;   // 스토리 모드에서 얻은 별을 표시하는 텍스트
    private Text _storyStarTextCtrl;

    public GameObject _storyMedalInfo;
    public GameObject _storyNextMedal;  // 스토리 모드에서 다음에 얻을 수 있는 메달
    private ModeMedalCtrl _storyMedalCtrl;
    public GameObject _storyNextMedalText;  // 스토리 모드에서 다음에 얻을 수 있는 메달에 대한 설명
    private Text _storyNextMedalTextCtrl;
    public GameObject _storyHighestMedalText;   // 스토리 모드에서 최고 등급 메달을 얻었다는 설명

    public GameObject _skillIconListPrefab;
    /// <summary>
    /// Sprite source for the next-skill background and icon, looked up by skill type and skill
    /// level.
    /// </summary>
    private SkillIconSpriteList _skillIconListCtrl;

    /// <summary>
    /// Reused by every GetInfoString call instead of allocating a new builder; the method empties
    /// it first, so text from one call never carries into the next.
    /// </summary>
    private StringBuilder _infoTextBuilder = new StringBuilder();


    /// <summary>
    /// ResetInfo writes through these cached references, so they must be set first; Unity runs
    /// Awake before Start, which covers the first refresh.
    /// </summary>
    void Awake()
    {
        _defenceBestScoreNumberCtrl = _defenceBestScoreNumberObj.GetComponent<MyNumber>();
        _defenceModeActivateTextCtrl = _defenceModeActivateText.GetComponent<Text>();
        _defenceMedalCtrl = _defenceNextMedal.GetComponent<ModeMedalCtrl>();
        _defenceNextMedalTextCtrl = _defenceNextMedalText.GetComponent<Text>();

        _storyNextSkillBGImg = _storyNextSkill.GetComponent<Image>();
        _storyNextSkillIconImg = _storyNextSkillIcon.GetComponent<Image>();
        _storyNextSkillTextCtrl = _storyNextSkillText.GetComponent<Text>();

        _storyStarTextCtrl = _storyStarText.GetComponent<Text>();

        _storyMedalCtrl = _storyNextMedal.GetComponent<ModeMedalCtrl>();
        _storyNextMedalTextCtrl = _storyNextMedalText.GetComponent<Text>();

        _skillIconListCtrl = _skillIconListPrefab.GetComponent<SkillIconSpriteList>();
    }

    // Start is called before the first frame update
    void Start()
    {
        ResetInfo();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Reads everything fresh from DataMgr.Instance and reapplies text and fonts, so calling it
    /// again after progress or a language change shows the new state.
    /// </summary>
    public void ResetInfo()
    {
        // 수비 모드 스코어
        _defenceBestScoreNumberCtrl.SetNumber(DataMgr.Instance.GetDefenceLevelScore(0), 0);

        // 수비 모드 랭크 정보
        int defenceRank = DataMgr.Instance.GetDefenceRank();
        // 마지막으로 깬 레벨이 개방 조건보다 작으면
        if(DataMgr.Instance.GetLastClearLevel() < DataMgr.Instance.GetGameSettingData(0))
        {
            _defenceModeActivateTextCtrl.text = GetInfoString(GamePlayInfoType.DefenceActivate);
            _defenceModeActivateTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
            _defenceModeActivate.SetActive(true);

            _defenceNextMedalCenter.SetActive(false);
        }
        // 기존 스코어가 0이면
        else if(DataMgr.Instance.GetDefenceLevelScore(0) == 0)
        {
            _defenceModeActivateTextCtrl.text = GetInfoString(GamePlayInfoType.DefenceOpened);
            _defenceModeActivateTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
            _defenceModeActivate.SetActive(true);

            _defenceNextMedalCenter.SetActive(false);
        }
        // 기존 스코어가 0 이상이고, 아직 최대 메달을 얻지 못했으면
        else if(defenceRank < DataMgr.Instance.GetDefenceRankCount() - 1)
        {
            _defenceNextMedalTextCtrl.text = GetInfoString(GamePlayInfoType.DefenceMedal);
            _defenceNextMedalTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
            _defenceNextMedalText.SetActive(true);

            _defenceHighestMedalText.SetActive(false);

            _defenceMedalCtrl.SetIconImg(defenceRank + 1);

            _defenceModeActivate.SetActive(false);
            _defenceNextMedalCenter.SetActive(true);
        }
        // 기존 스코어가 0 이상이고, 이미 최대 메달을 얻었으면
        else
        {
            _defenceNextMedalText.SetActive(false);
            _defenceHighestMedalText.SetActive(true);
            _defenceHighestMedalText.GetComponent<Text>().font = DataMgr.Instance._multiLangMgr.GetFont();

            _defenceMedalCtrl.SetIconImg(defenceRank);

            _defenceModeActivate.SetActive(false);
            _defenceNextMedalCenter.SetActive(true);
        }

        // 스토리 랭크 정보
        int storyRank = DataMgr.Instance.GetStoryRank();
        // All three story panels are hidden first, so each branch below only has to switch on the
        // one it uses.
        _storyMedalInfo.SetActive(false);
        _storyNextSkill.SetActive(false);
        _storyStarInfo.SetActive(false);
        // 이미 최대 메달을 얻었을 때
        if(storyRank == DataMgr.Instance.GetStoryRankCount() - 1)
        {
            _storyHighestMedalText.SetActive(true);
            _storyHighestMedalText.GetComponent<Text>().font = DataMgr.Instance._multiLangMgr.GetFont();
            _storyNextMedalText.SetActive(false);

            _storyMedalCtrl.SetIconImg(storyRank);

            _storyMedalInfo.SetActive(true);
        }
        // 최대 레벨을 깼을 때
        else if(DataMgr.Instance.GetLastClearLevel() == DataMgr.Instance.GetMaxLevel())
        {
            // 최대 별 획득
            if(DataMgr.Instance.GetStageStarSum() == DataMgr.Instance.GetStageStarMax())
            {
                _storyNextMedalTextCtrl.text = GetInfoString(GamePlayInfoType.StoryNextMedal);
                _storyNextMedalTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                _storyNextMedalText.SetActive(true);

                _storyHighestMedalText.SetActive(false);
                
                _storyMedalCtrl.SetIconImg(storyRank + 1);

                _storyMedalInfo.SetActive(true);
            }
            // 최대 별 얻지 못함
            else
            {
                _storyStarTextCtrl.text = GetInfoString(GamePlayInfoType.StoryStarInfo);
                _storyStarTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
                _storyStarInfo.SetActive(true);
            }
        }
        // 아직 개척 중일 때
        else
        {
            _storyNextSkillTextCtrl.text = GetInfoString(GamePlayInfoType.StoryNextSkill);
            _storyNextSkillTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

            // The next skill-unlock level is looked up from the last cleared level; its unlock
            // info decides between a new skill icon and the level-up picture.
            int nextOpenLevel = DataMgr.Instance.GetNextSkillOpenLevel(DataMgr.Instance.GetLastClearLevel());
            DataMgr.SkillOpenInfo info = DataMgr.Instance.GetSkillOpenInfo(nextOpenLevel);

            // 스킬이 개방될 경우
            if(!info.levelUp)
            {
                _storyNextSkillBGImg.sprite = _skillIconListCtrl.GetSkillIconBGSprite(info.skillType);
                _storyNextSkillIconImg.sprite = _skillIconListCtrl.GetSkillIconSprite(info.skillType, info.skillLevel);
                _storyNextSkillIcon.SetActive(true);
                _storyNextSkillLevelUp.SetActive(false);
            }
            // 강화
            else
            {
                _storyNextSkillIcon.SetActive(false);
                _storyNextSkillLevelUp.SetActive(true);
            }
            _storyNextSkill.SetActive(true);
        }
    }

    /// <summary>
    /// Builds the message for one display state. Each case picks a fixed string id from the
    /// language manager and fills its placeholders with a derived number. Both medal-gap cases
    /// share template 30019, and both top-medal cases share 30018, so only the number differs
    /// between modes.
    /// </summary>
    string GetInfoString(GamePlayInfoType type)
    {
        // Empties the shared builder; without this, text from the previous call would stay in
        // front of the new message.
        _infoTextBuilder.Remove(0, _infoTextBuilder.Length);
        int nextRankScore = 0;
        switch(type)
        {
            case GamePlayInfoType.DefenceActivate:
                // Levels left before defence unlocks: the unlock level minus the last cleared
                // level, e.g. 10 - 7 = 3.
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30022), DataMgr.Instance.GetGameSettingData(0) - DataMgr.Instance.GetLastClearLevel());
                break;
            case GamePlayInfoType.DefenceOpened:
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30030));
                break;
            case GamePlayInfoType.DefenceMedal:
                nextRankScore = DataMgr.Instance.GetDefenceRankScore(DataMgr.Instance.GetDefenceRank() + 1);
                // Points to the next defence medal: the threshold of rank + 1 minus the best
                // score, e.g. 5000 - 3200 = 1800. ResetInfo asks for this only below the top rank,
                // so rank + 1 is a valid rank index.
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30019), nextRankScore - DataMgr.Instance.GetDefenceLevelScore(0));
                break;
            case GamePlayInfoType.DefenceHighestMedal:
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30018));
                break;
            case GamePlayInfoType.StoryNextSkill:
                int nowLevel = DataMgr.Instance.GetLastClearLevel();
                int nextLevel = DataMgr.Instance.GetNextSkillOpenLevel(nowLevel);
                // Levels still to clear before the next skill opens, e.g. next unlock at 12 with
                // last clear 9 gives 3.
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30021), nextLevel - nowLevel);
                break;
            case GamePlayInfoType.StoryStarInfo:
                // The star counts are taken as floats so sum / max keeps its fraction; integer
                // division would give 0 percent until every star is collected. Example: 45 of 60
                // stars gives 15 missing and (int)(0.75 * 100) = 75 percent.
                float sum = DataMgr.Instance.GetStageStarSum();
                float max = DataMgr.Instance.GetStageStarMax();
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30020), (int)(max - sum), (int)((sum / max) * 100));
                break;
            case GamePlayInfoType.StoryNextMedal:
                nextRankScore = DataMgr.Instance.GetStoryRankScore(DataMgr.Instance.GetStoryRank() + 1);
                // The story medal gap uses the total score at index 0 rather than a level best
                // score, e.g. threshold 20000 minus total 18500 gives 1500.
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30019), nextRankScore - DataMgr.Instance.GetTotalScore(0));
                break;
            case GamePlayInfoType.StoryHighestMedal:
                _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30018));
                break;

        }
        return _infoTextBuilder.ToString();
    }


    /// <summary>
    /// Selects which message GetInfoString builds; each value maps to exactly one case there.
    /// </summary>
    enum GamePlayInfoType
    {
        DefenceActivate = 0, DefenceOpened, DefenceMedal, DefenceHighestMedal, 
        StoryNextSkill, StoryStarInfo, StoryNextMedal, StoryHighestMedal
    }


}
