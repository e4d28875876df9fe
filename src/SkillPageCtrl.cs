/*
 * Builds a vertically scrolling skill tree and keeps its selection UI in step with DataMgr. Init
 * sizes the content, places one open-level number and gauge line per row, then creates an icon for
 * every skill level that has an open level, filing each icon both by row and by skill. Icons
 * report info clicks and toggle changes back through delegates. The handlers renumber skills,
 * allow one selection per row and position the shared mini popup, which Update closes once the
 * content scrolls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillPageCtrl : MonoBehaviour {
    public GameObject _viewport;
    RectTransform _viewportRectTransform;

    public GameObject _content;
    Vector2 _iconPositionGapRatio = new Vector2(0.3f, 0.3f);
    /// <summary>
    /// Content y recorded when the popup opens; Update measures scrolling against it.
    /// </summary>
    float _beforeContentY;
    RectTransform _contentRectTransform;
    
    public GameObject _skillOpenLevelLinePrefab;
    public GameObject _skillOpenLevelNumberPrfab;

    public GameObject _skillIconPrefab;
    RectTransform _skillIconRectTransForm;
    Vector2 _skillIconRect;

    public GameObject _skillInfoMiniPopup;
    SkillInfoMiniPopupCtrl _skillInfoMiniPopupCtrl;

    /// <summary>
    /// Icons grouped by row, where the row is an index into the open-level list, so all of a row's
    /// selectable icons can be switched together.
    /// </summary>
    List<SkillPageIconCtrl>[] _iconCtrlArr_LineNumber;
    /// <summary>
    /// Icons grouped by skill index in ascending skill-level order, the order UpdateSkillIconLevel
    /// numbers them in.
    /// </summary>
    List<SkillPageIconCtrl>[] _iconCtrlArr_SkillType;

    // Use this for initialization
    void Start () {
        Init();
    }

    // Update is called once per frame
    void Update () {
        // Closes the popup, with its shrink animation, once the content has moved more than 5
        // units from where it was when the popup opened, so the popup does not drift away from its
        // icon.
        if (_skillInfoMiniPopupCtrl.isActive())
        {
            if (Mathf.Abs(_beforeContentY - _contentRectTransform.anchoredPosition3D.y) > 5.0f)
            {
                _skillInfoMiniPopupCtrl.SetActivePopup(false);
            }
        }
    }

    void Init()
    {
        // The popup's Init must run before it is positioned or filled, because it caches the
        // components SetPosition and SetString use; it also hides the popup.
        _skillInfoMiniPopupCtrl = _skillInfoMiniPopup.GetComponent<SkillInfoMiniPopupCtrl>();
        _skillInfoMiniPopupCtrl.Init();


        _iconCtrlArr_LineNumber = new List<SkillPageIconCtrl>[DataMgr.Instance.GetSkillOpenLevelListCount()];
        for (int i = 0; i < _iconCtrlArr_LineNumber.Length; i++)
        {
            _iconCtrlArr_LineNumber[i] = new List<SkillPageIconCtrl>();
        }

        _iconCtrlArr_SkillType = new List<SkillPageIconCtrl>[(int)InGameMgr.SkillType.EndIdx];
        for (int i = 0; i < _iconCtrlArr_SkillType.Length; i++)
        {
            _iconCtrlArr_SkillType[i] = new List<SkillPageIconCtrl>();
        }


        _skillIconRectTransForm = _skillIconPrefab.GetComponent<RectTransform>();
        _skillIconRect.x = _skillIconRectTransForm.rect.width;
        _skillIconRect.y = _skillIconRectTransForm.rect.height;

        _contentRectTransform = _content.GetComponent<RectTransform>();
        // Height holds N icon rows plus N+1 gaps of 0.3 icon height: with a 100-unit icon and 5
        // open levels, 5*100 + 6*30 = 680.
        _contentRectTransform.sizeDelta = new Vector2(0,
            (_skillIconRect.y * DataMgr.Instance.GetSkillOpenLevelListCount()) +       //아이콘이 차지하는 영역
            (_skillIconRect.y * _iconPositionGapRatio.y * (DataMgr.Instance.GetSkillOpenLevelListCount() + 1)));    //아이콘 간 간격


        _viewportRectTransform = _viewport.GetComponent<RectTransform>();
        // Offsets the content by how far it exceeds the viewport height, e.g. 680 - 400 = 280 for
        // a 400-unit viewport.
        _contentRectTransform.anchoredPosition3D = new Vector3(0, _contentRectTransform.sizeDelta.y - _viewportRectTransform.rect.height, 0);

        // With the 0.3 ratio, columns are 1.3 icon widths apart; startPosX is one column left of
        // center, so adding iconPosX once gives x = 0 and twice gives one column right.
        float startPosX = -(_skillIconRect.x + _skillIconRect.x * _iconPositionGapRatio.x);    //점선 시작 위치
        float iconPosX = _skillIconRect.x + _skillIconRect.x * _iconPositionGapRatio.x;
        float lineToLineGap = _skillIconRect.y + _skillIconRect.y * _iconPositionGapRatio.y;
        float iconGap = _skillIconRect.y * _iconPositionGapRatio.y;

        //오픈 레벨 숫자와 점선(배치 작업)
        for (int i = 0; i < DataMgr.Instance.GetSkillOpenLevelListCount(); i++)
        {
            GameObject instObj = Instantiate(_skillOpenLevelNumberPrfab, _content.transform);
            RectTransform levelNumberRT = instObj.GetComponent<RectTransform>();
            SkillLevelNumberCtrl levelNumberCtrl = instObj.GetComponent<SkillLevelNumberCtrl>();

            // Row i sits lineToLineGap * i above row 0; with a 100-unit icon at scale 1 and a
            // content height of 680, row 0 lands at -340 + 30 + 50 = -260 and row 1 at -130.
            levelNumberRT.anchoredPosition3D = new Vector3(_contentRectTransform.rect.width * -0.5f + 35, //화면 너비 절반 + 800X1280기준 왼쪽 간격
                                                            _contentRectTransform.sizeDelta.y * -0.5f +     //content영역 절반 + 
                                                            iconGap +       //아이콘간 간격
                                                            +_skillIconRect.y * _skillIconRectTransForm.localScale.y * 0.5f +   //아이콘 높이의 절반 + 
                                                            lineToLineGap * i);            //행간 간격

            MyNumber levelNumberMgr = instObj.GetComponent<MyNumber>();
            // Shows the stored open level plus one.
            levelNumberMgr.SetNumber(DataMgr.Instance.GetSkillOpenLevel(i) + 1, 0);

            // 오픈 레벨 숫자 밑 게이지
            GameObject instLineObj = Instantiate(_skillOpenLevelLinePrefab, _content.transform);
            RectTransform lineRT = instLineObj.GetComponent<RectTransform>();
            SkillLevelLineCtrl lineCtrl = instLineObj.GetComponent<SkillLevelLineCtrl>();
            // Row 0 gets a half-length line; other rows span the gap toward row i-1, less the
            // number's height and a 10-unit margin. The line is then placed 17 units left of the
            // number and 5 units below its lower edge.
            if (i == 0)
            {
                lineRT.sizeDelta = new Vector2(lineRT.rect.width, (lineToLineGap - levelNumberRT.rect.height - 10) * 0.5f);
            }
            else
            {
                lineRT.sizeDelta = new Vector2(lineRT.rect.width, (lineToLineGap - levelNumberRT.rect.height - 10));
            }
            lineRT.anchoredPosition3D = new Vector3(levelNumberRT.anchoredPosition3D.x - 17,
                levelNumberRT.anchoredPosition3D.y - levelNumberRT.rect.height * 0.5f - 5, 0);

            // 해당 레벨의 오픈 여부에 따라 게이지 색 정보가 변한다.
            if (DataMgr.Instance.GetSkillOpenLevel(i) <= DataMgr.Instance.GetLastClearLevel())
            {
                lineCtrl.SetGaugeFillRatio(1.0f);
                levelNumberCtrl.SetActiveLevelOnImage(true);
            }
            else
            {
                if (i == 0)
                {
                    if (DataMgr.Instance.GetSkillOpenLevel(i) > DataMgr.Instance.GetLastClearLevel())
                    {
                        lineCtrl.SetGaugeFillRatio(GetOpenLevelGaugeRatio(0, DataMgr.Instance.GetSkillOpenLevel(i)));
                    }
                }
                else if( DataMgr.Instance.GetSkillOpenLevel(i - 1) <= DataMgr.Instance.GetLastClearLevel())
                {
                    lineCtrl.SetGaugeFillRatio(GetOpenLevelGaugeRatio(DataMgr.Instance.GetSkillOpenLevel(i - 1) + 1,
                        DataMgr.Instance.GetSkillOpenLevel(i)));
                }
                else
                {
                    lineCtrl.SetGaugeFillRatio(0);
                }
                levelNumberCtrl.SetActiveLevelOnImage(false);
            }
        }

        //오픈 레벨 아이콘
        int[] arrPosIndex = new int[DataMgr.Instance.GetSkillInfoDataLength()];
        // Select icons share three columns through this counter, which starts at 2: the first
        // skill needing a column gets 2 % 3 = 2 (right), the next 0 (left), then 1 (center), then
        // 2 again. arrPosIndex keeps each skill's column so all its Select icons line up.
        int iconPosCoumt = 3;
        int arrPosIndex_Count = iconPosCoumt - 1;
        for (int skilIdx = 0; skilIdx < DataMgr.Instance.GetSkillInfoDataLength(); skilIdx++)
        {
            arrPosIndex[skilIdx] = -1;

            for (int skillLevel = 0; skillLevel < DataMgr.Instance.GetSkillInfoDataLenthWithSkillType(skilIdx); skillLevel++)
            {
                int unlockLevel = DataMgr.Instance.GetSkillOpenLevel(skilIdx, skillLevel);
                Vector2 iconPos = new Vector2(startPosX, iconGap);

                // Skill levels whose open level is -1 get no icon.
                if (unlockLevel > -1)
                {
                    // 오픈 레벨 선택 형식이면, 타입을 바꾼다.
                    SkillPageIconCtrl.SKillIconType iconType = SkillPageIconCtrl.SKillIconType.AutoOpen;

                    int lineNumber = GetIconLineNumber(unlockLevel);
                    iconPos.y += lineToLineGap * lineNumber;

                    // 해당 레벨에 선택에 따라서 한줄에 들어가는 position을 바꾼다.
                    if(DataMgr.Instance.IsOnlyOneSkillInClearLevel((InGameMgr.SkillType)skilIdx, unlockLevel) || skillLevel == 0)
                    {
                        iconPos.x += iconPosX;
                    }
                    else
                    {
                        if (arrPosIndex[skilIdx] == -1)
                        {
                            arrPosIndex[skilIdx] = (arrPosIndex_Count) % iconPosCoumt;
                            arrPosIndex_Count++;
                        }
                        iconPos.x += iconPosX * arrPosIndex[skilIdx];

                        iconType = SkillPageIconCtrl.SKillIconType.Select;
                    }

                    GameObject instObj = Instantiate(_skillIconPrefab, _content.transform);
                    RectTransform iconRT = instObj.GetComponent<RectTransform>();
                    iconRT.anchoredPosition3D = new Vector3(iconPos.x, iconPos.y);

                    // 스킬가지고 있는 정보 설정
                    SkillPageIconCtrl skillIconCtrl = instObj.GetComponent<SkillPageIconCtrl>();
                    skillIconCtrl.InitIconType(iconType, skilIdx, skillLevel, unlockLevel);
                    skillIconCtrl.AddNoticeClickSkillInfoButton(NoticeClickSkillInfoButton);
                    skillIconCtrl.AddNoticeChangeSelectInfo(NoticeChangeIconSelectInfo);
                    

                    // unlockLevel is expected to be one of the listed open levels, since its row
                    // index is used directly.
                    _iconCtrlArr_LineNumber[lineNumber].Add(skillIconCtrl);

                    _iconCtrlArr_SkillType[skilIdx].Add(skillIconCtrl);
                }
            }

            // Numbering runs only after all of the skill's icons exist, because it walks the whole
            // per-skill list.
            UpdateSkillIconLevel(skilIdx);
        }

    }

    /// <summary>
    /// Numbers a skill's icons in creation order: AutoOpen icons and toggled-on unlocked Select
    /// icons take consecutive numbers from 1, while toggled-off or locked Select icons all show the
    /// skill's current level plus one with 1 as the second argument. Example: AutoOpen, Select on,
    /// Select off at skill level 2 show 1, 2, then (3, 1).
    /// </summary>
    void UpdateSkillIconLevel(int skillIdx)
    {
        // 한번에 아이콘 체크(자동 오픈과, 선택 오픈 증가 아이콘)
        int idleCount = 1;
        int checkCount = 1 + DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)skillIdx);

        if (checkCount == 0)
        {
            checkCount = 1;
        }

        int doubleCheckCount = 1;

        for (int i = 0; i < _iconCtrlArr_SkillType[skillIdx].Count; i++)
        {
            SkillPageIconCtrl iconCtrl = _iconCtrlArr_SkillType[skillIdx][i];

            if (iconCtrl.GetSkillIconType() == SkillPageIconCtrl.SKillIconType.AutoOpen)
            {
                iconCtrl.SetLevelNumber(idleCount, 0);
                idleCount++;
            }
            else
            {
                if (iconCtrl.GetOpenLevel() <= DataMgr.Instance.GetLastClearLevel())
                {
                    // toggle이 켜진 것만 숫자를 알아볼 수 있도록 한다.
                    if (iconCtrl.GetToggleON())
                    {
                        iconCtrl.SetLevelNumber(idleCount, 0);
                        idleCount++;
                    }
                    else
                    {
                        iconCtrl.SetLevelNumber(checkCount, 1);
                    }
                }
                else
                {
                    iconCtrl.SetLevelNumber(checkCount, 1);
                    doubleCheckCount++;
                }
            }
        }
    }

    /// <summary>
    /// Only hides: false deactivates the popup object at once, skipping its close animation, and
    /// true does nothing.
    /// </summary>
    public void SetActivePopup(bool active)
    {
        if(!active)
            _skillInfoMiniPopup.SetActive(false);
    }

    /// <summary>
    /// Ratio of experience earned to experience needed for levels startLevel..endLevel inclusive:
    /// cleared levels count in full and, when endLevel is not cleared, the player's current exp is
    /// added. Example: levels 3..5 needing 10, 20 and 30 with level 3 cleared and 5 exp gives (10 +
    /// 5) / 60 = 0.25.
    /// </summary>
    float GetOpenLevelGaugeRatio(int startLevel, int endLevel)
    {
        float exLevel = 0;
        float clearEx = 0;
        for (int i = startLevel; i <= endLevel; i++)
        {
            // 해당 레벨을 까지 필요한 경험치 정도
            exLevel += DataMgr.Instance.GetLevelUpExpWithLevel(i);
            
            // 해당 레벨까지 클리어된 경험치 량
            if (DataMgr.Instance.GetLastClearLevel() >= i)
            {
                clearEx += DataMgr.Instance.GetLevelUpExpWithLevel(i);
            }
        }

        //자신의 경험치까지 체크해준다.
        if (DataMgr.Instance.GetLastClearLevel() < endLevel)
        {
            clearEx += DataMgr.Instance.GetPCExp();
        }


        return clearEx / exLevel;
    }

    /// <summary>
    /// Maps an open level to its row index by linear search, returning -1 when the level is not
    /// listed.
    /// </summary>
    int GetIconLineNumber(int openLevel)
    {
        for (int i = 0; i < DataMgr.Instance.GetSkillOpenLevelListCount(); i++)
        {
            if (openLevel == DataMgr.Instance.GetSkillOpenLevel(i))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// A level of -1 means the skill's current level from DataMgr; the popup shows level + 1 as its
    /// number and uses the level itself for the text.
    /// </summary>
    void SetActiveInfoPopup(int skillIdx, Vector3 iconPosition, bool isNormalInfo, int level = -1)
    {
        if (level != -1)
        {
            _skillInfoMiniPopupCtrl.SetLevelNumber((level + 1));
            _skillInfoMiniPopupCtrl.SetString(skillIdx, level, isNormalInfo);
        }
        else
        {
            _skillInfoMiniPopupCtrl.SetLevelNumber((DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)skillIdx) + 1));
            _skillInfoMiniPopupCtrl.SetString(skillIdx, DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)skillIdx), isNormalInfo);
        }

        // 팝업의 변하는 position y 값을 저장한다.
        _beforeContentY = _contentRectTransform.anchoredPosition3D.y;

        // Converts the icon's content-space y into the popup's space, one icon height higher, and
        // clamps it at half the viewport height. Example: icon y 500, content height 680, content
        // y 280, viewport 400, icon 100 gives 500 - 680 + 280 + 200 + 100 = 400, which is clamped
        // to 200.
        float setY = iconPosition.y - _contentRectTransform.rect.height + _contentRectTransform.anchoredPosition3D.y
                    + (_viewportRectTransform.rect.height * 0.5f) + _skillIconRect.y;

        // 팝업이 보여지는 화면 밖으로 벗어날 경우 보여지는 화면 안에 있을 수 있게 설정
        if (setY > (_viewportRectTransform.rect.height * 0.5f))
        {
            setY = (_viewportRectTransform.rect.height * 0.5f);
        }

        _skillInfoMiniPopupCtrl.SetPosition(iconPosition.x, setY);
        _skillInfoMiniPopupCtrl.SetActivePopup(true);

        
    }

    /// <summary>
    /// Info-button clicks show the general description at the icon's position.
    /// </summary>
    public void NoticeClickSkillInfoButton(int skillIdx, int level, Vector3 position)
    {
        SetActiveInfoPopup(skillIdx, position, true);
    }

    /// <summary>
    /// Turning one Select icon on turns off every other skill's Select icon in the same row and
    /// renumbers those skills; SetSelect flags their toggles, so the change is not reported back
    /// here. The chosen skill's detailed info pops up and all Select arrows in the row hide.
    /// </summary>
    public void NoticeChangeIconSelectInfo(int skillIdx, int openLevel, bool isOn)
    {
        // 정보가 표시됨.
        if (isOn)
        {
            int lineNum = GetIconLineNumber(openLevel);

            // 선택 가능한 아이콘을 정보선 아래에 모두 끈다.
            for (int i = 0; i < _iconCtrlArr_LineNumber[lineNum].Count; i++)
            {
                SkillPageIconCtrl skil = _iconCtrlArr_LineNumber[lineNum][i];

                if (skil.GetSkillIconType() == SkillPageIconCtrl.SKillIconType.Select)
                {
                    if (skil.GetSkillTypeIdx() != skillIdx)
                    {
                        skil.SetSelect(false);

                        // 선택이 해제된 아이콘의 레벨을 넣어준다
                        UpdateSkillIconLevel(skil.GetSkillTypeIdx());
                    }
                    else
                    {
                        // 선택된 스킬 level 정보를 표시해줌.
                        SetActiveInfoPopup(skillIdx, skil.GetPosition(), false);
                    }

                    skil.SetSelectArrowActive(false);
                }
            }

            // 토글이 on될 때 사운드 재생
            SoundMgr.Instance.PlayFX((int)SoundMgr.FX.Select_SKILL);
        }
        else
        {
            // 이제 한가지라도 선택이 되지 않았다면 모든 선택가능한 아이콘을 켜준다.
            if(DataMgr.Instance.SelectedSkillInOpenLevel(openLevel) == InGameMgr.SkillType.EndIdx)
            {
                // 토글이 off될 때 사운드 재생
                SoundMgr.Instance.PlayFX((int)SoundMgr.FX.Unselect_SKILL);

                // Reached only when the row has no selection left: the matching skill's detailed
                // info is shown and the row's Select arrows come back.
                int lineNum = GetIconLineNumber(openLevel);

                // 선택 가능한 아이콘을 정보선 아래에 모두 켠다.
                for (int i = 0; i < _iconCtrlArr_LineNumber[lineNum].Count; i++)
                {
                    SkillPageIconCtrl skil = _iconCtrlArr_LineNumber[lineNum][i];

                    if(skil.GetSkillTypeIdx() == skillIdx)
                    {
                        // 선택된 스킬 level 정보를 표시해줌.
                        SetActiveInfoPopup(skillIdx, skil.GetPosition(), false);
                    }

                    if (skil.GetSkillIconType() == SkillPageIconCtrl.SKillIconType.Select)
                    {
                        skil.SetSelectArrowActive(true);
                    }
                }
            }
        }

        // 선택된 아이콘 넘버를 바꾼다.
        UpdateSkillIconLevel(skillIdx);
    }

}
