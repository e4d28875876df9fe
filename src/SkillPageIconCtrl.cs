/*
 * One skill icon on the skill page, set up by InitIconType from its type, skill index, skill level
 * and open level. It shows a locked overlay until the open level is cleared and, on Select icons,
 * a toggle whose changes are saved to DataMgr and then reported through NoticeChangeSelectInfo.
 * Info-button clicks are reported through NoticeClickSkillInfoButton. _ignoreNextToggleChange lets
 * toggle changes made from code pass without being saved or reported.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillPageIconCtrl : MonoBehaviour {
    public enum SKillIconType
    {
        AutoOpen,               //오픈 레벨 자동 오픈형
        Select,                 //오픈 레벨 선택 오픈형
    }

    public enum SKillIconState
    {
        Disable,                //비활성화
        Idle,                   //기본
        Enable,                 //선택 가능 상태
    }

    SKillIconType _iconType;
    SKillIconState _iconState;

    int _skillTypeIdx;
    int _skillLevel;    
    int _openLevel;

    public GameObject _skillBGObject;
    Image _skillBGImage;

    public GameObject _skillImgObject;
    Image _skillImage;
    public GameObject _infoButton;

    public GameObject _disableImg;
    
    public GameObject _selectToggle;
    Toggle _selectToggleCtrl;
    /// <summary>
    /// Raised before a change to isOn made from code, so the next ChangeToggle skips the save and
    /// the callback. It is raised only when the value really differs, since a Toggle raises no
    /// change for an equal value and a flag left set would swallow the next user tap.
    /// </summary>
    bool _ignoreNextToggleChange;

    public GameObject _selectArrow;

    public GameObject _skillLevelObject;
    MyNumber _skillLevelNumber;

    public delegate void NoticeClickSkillInfoButton(int skillTypeIdx, int level, Vector3 position);
    NoticeClickSkillInfoButton _NoticeClickSkillInfoButton;

    public delegate void NoticeChangeSelectInfo(int skillTypeIdx, int openLevel, bool isOn);
    NoticeChangeSelectInfo _NoticeChangeSelectInfo;

    // 스킬 이미지 저장 스크립터
    public GameObject _skillIconSpriteListPrefab;
    SkillIconSpriteList _skillIconSpriteListCtrl;

    RectTransform _rt;

    // Use this for initialization
    void Start () {
        // _rt is cached here, so GetPosition works only after Start has run.
        _rt = GetComponent<RectTransform>();
    }
	
    // Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Must be called before SetLevelNumber or any toggle method, because it caches the components
    /// they use; SkillPageCtrl calls it right after Instantiate, before Start.
    /// </summary>
    public void InitIconType(SKillIconType iconType, int skillTypeIdx, int skillLevel, int openLevel)
    {
        _skillIconSpriteListCtrl = _skillIconSpriteListPrefab.GetComponent<SkillIconSpriteList>();

        _skillLevelNumber = _skillLevelObject.GetComponent<MyNumber>();

        _iconType = iconType;

        _skillTypeIdx = skillTypeIdx;
        _skillLevel = skillLevel;
        _openLevel = openLevel;

        _selectToggleCtrl = _selectToggle.GetComponent<Toggle>();
        // Toggle state before syncing, used to tell whether the sync will raise a change.
        bool beforeSelectToggle = _selectToggleCtrl.isOn;

        // 스킬 배경 설정
        _skillBGImage = _skillBGObject.GetComponent<Image>();
        _skillBGImage.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(skillTypeIdx);

        // 스킬 이미지 설정
        _skillImage = _skillImgObject.GetComponent<Image>();
        _skillImage.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(skillTypeIdx, skillLevel);
        _skillImage.preserveAspect = true;

        switch (iconType)
        {
            case SKillIconType.AutoOpen:
                // AutoOpen icons show skillLevel + 1, which SetLevelNumber maps back to the
                // skillLevel sprite.
                SetLevelNumber(_skillLevel + 1);
                _selectToggle.SetActive(false);

                // 초기에 대한 간단한 정보를 표시하기 위해 Auto 오픈은 i모양 버튼을 활성화 시킨다.
                _infoButton.SetActive(true);

                break;
            case SKillIconType.Select:
                _selectToggle.SetActive(true);

                _infoButton.SetActive(false);

                break;
        }

        // 오픈 레벨 도달 여부에 따른 아이콘 설정
        if(openLevel > DataMgr.Instance.GetLastClearLevel())
        {
            // Locked icons get the overlay, an off and non-interactive toggle, no arrow, and the
            // info button even when they are Select icons.
            _disableImg.SetActive(true);
            _selectToggleCtrl.interactable = false;
            _selectToggleCtrl.isOn = false;

            SetSelectArrowActive(false);

            _infoButton.SetActive(true);
        }
        else
        {
            _disableImg.SetActive(false);

            // Unlocked icons take their toggle state from the saved selection.
            bool afterSelectToggleState = DataMgr.Instance.IsSelectedSkill(skillTypeIdx, openLevel);

            if (beforeSelectToggle != afterSelectToggleState)
            {
                _ignoreNextToggleChange = true;
                _selectToggleCtrl.isOn = afterSelectToggleState;
            }
            
            _selectToggleCtrl.interactable = true;

            // Unlocked Select icons hide the info button and show the arrow only while no skill is
            // chosen at this open level (EndIdx); AutoOpen icons never show it.
            if (iconType == SKillIconType.Select)
            {
                _infoButton.SetActive(false);

                if(DataMgr.Instance.SelectedSkillInOpenLevel(openLevel) == InGameMgr.SkillType.EndIdx)
                {
                    SetSelectArrowActive(true);
                }
                else
                {
                    SetSelectArrowActive(false);
                }
            }
            else
            {
                SetSelectArrowActive(false);
            }
        }
    }

    public int GetSkillTypeIdx()
    {
        return _skillTypeIdx;
    }

    public SKillIconType GetSkillIconType()
    {
        return _iconType;
    }

    public bool GetToggleON()
    {
        return _selectToggleCtrl.isOn;
    }

    public void SetSelect(bool isOn)
    {
        // Same rule as in InitIconType: the ignore flag is raised only when isOn really changes.
        if (_selectToggleCtrl.isOn != isOn)
        {
            _ignoreNextToggleChange = true;
            _selectToggleCtrl.isOn = isOn;       
        }
    }

    public void SetSelectPossible(bool possible)
    {
        _selectToggleCtrl.interactable = possible;
    }

    public void SetSelectArrowActive(bool active)
    {
        _selectArrow.SetActive(active);
    }

    public void SetLevelNumber(int level, int multiplyNumber = 0)
    {
        _skillLevelNumber.SetNumber(level, multiplyNumber);

        // The sprite index is level + multiplyNumber - 1, so SetLevelNumber(3) uses sprite 2 and
        // SetLevelNumber(3, 1) uses sprite 3.
        _skillImage.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(_skillTypeIdx, level + multiplyNumber - 1);
    }

    public void OnClickInfoButton()
    {
        // Reports the icon's fixed skill level, not the number it currently shows.
        _NoticeClickSkillInfoButton(_skillTypeIdx, _skillLevel, GetPosition());
    }

    public void AddNoticeClickSkillInfoButton(NoticeClickSkillInfoButton func)
    {
        // Listeners combine with +=, so adding the same handler twice calls it twice.
        _NoticeClickSkillInfoButton += func;
    }

    public void AddNoticeChangeSelectInfo(NoticeChangeSelectInfo func)
    {
        _NoticeChangeSelectInfo += func;
    }

    public int GetOpenLevel()
    {
        return _openLevel;
    }

    public void ChangeToggle()
    {
        // A flagged change is used up and dropped; any other change is saved to DataMgr before
        // listeners run, so they read the new selection.
        if(_ignoreNextToggleChange)
        {
            _ignoreNextToggleChange = false;
        }
        else
        {
            DataMgr.Instance.ChangeSelectSkillInClearLevel(_skillTypeIdx, _openLevel, _selectToggleCtrl.isOn);
            _NoticeChangeSelectInfo(_skillTypeIdx, _openLevel, _selectToggleCtrl.isOn);
        }
    }

    public Vector3 GetPosition()
    {
        return _rt.anchoredPosition3D;
    }
}
