using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillInfoMiniPopupCtrl : MonoBehaviour {
    public GameObject _levelNumber;
    MyNumber _levelNumberMgr;
    public GameObject _infoText;
    Text _infoTextText;

    private System.Text.StringBuilder _infoTextBuilder = new System.Text.StringBuilder();

	RectTransform _rt;

    private MyUtil.ChangeValueWithTimeRatioInfo _activeAniInfo;

    private float _activeTime;

    private bool _isInit;

    const float _smallScale = 0.0f;

	// Use this for initialization
	void Awake () {
        Init();
    }

    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Active 애니메이션 처리
        UpdateActiveAnimation();

        // 스마트폰은 활성화 후 서서히 꺼짐.
        #if !UNITY_EDITOR
        if (_activeTime > 0)
        {
            _activeTime -= Time.deltaTime;
            if (_activeTime <= 0)
            {
                //비활성화
                SetActivePopup(false);
            }
        }
        #endif
    }

    public void Init()
    {
        if (_isInit == false)
        {
            _isInit = true;

            _activeTime = 0;

            _levelNumberMgr = _levelNumber.GetComponent<MyNumber>();

            _infoTextText = _infoText.GetComponent<Text>();

            _rt = gameObject.GetComponent<RectTransform>();

            _activeAniInfo._isChanging = false;
            gameObject.SetActive(false);

        }
    }

    public void SetPosition(float x, float y)
    {
        _rt.anchoredPosition3D = new Vector3(x, y, _rt.anchoredPosition3D.z);
    }

    public void SetLevelNumber(int level)
    {
        _levelNumberMgr.SetNumber(level, 0);
    }

    public void SetString(int skillIdx, int skillLevel, bool normalInfo)
    {
        if (normalInfo)
        {
            switch ((InGameMgr.SkillType)skillIdx)
            {
                case InGameMgr.SkillType.Penetrate:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20007);
                    break;
                case InGameMgr.SkillType.Concentrate:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20008);
                    break;
                case InGameMgr.SkillType.DetailedAngle:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20009);
                    break;
                case InGameMgr.SkillType.BentShot:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20010);
                    break;
                case InGameMgr.SkillType.MultiShot:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20011);
                    break;
                default:
                    _infoTextText.text = "error";
                    break;
            }

            _infoTextText.font = DataMgr.Instance._multiLangMgr.GetFont();
        }
        else
        {
            _infoTextBuilder.Remove(0, _infoTextBuilder.Length);
            switch ((InGameMgr.SkillType)skillIdx)
            {
                case InGameMgr.SkillType.Concentrate:
                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(20002),
                        DataMgr.Instance.GetSkillActiveTime(InGameMgr.SkillType.Concentrate),
                        DataMgr.Instance.GetSkillCoolTime(InGameMgr.SkillType.Concentrate));
                    break;

                case InGameMgr.SkillType.Penetrate:
                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(20006),
                        DataMgr.Instance.GetSkillPenetrateMaxCount(),
                        DataMgr.Instance.GetSkillPenetrateMaxCount_MultiShotArrow());
                    break;

                case InGameMgr.SkillType.MultiShot:
                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(20004),
                        DataMgr.Instance.GetSkillMultiShotCount(skillLevel));
                    break;

                default:
                    _infoTextText.text = "error";

                    return;
            }
            // 여러 줄 표시
            _infoTextText.text = _infoTextBuilder.ToString();
            _infoTextText.font = DataMgr.Instance._multiLangMgr.GetFont();

        }
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    public void SetActivePopup(bool active)
    {
        // 애니메이션 추가
        if (active)
        {
            _activeTime = 0;


            _rt.localScale = new Vector3(_smallScale, _smallScale, _smallScale);
            MyUtil.InitValueWithTimeRatio(ref _activeAniInfo, _smallScale, 1f, 0.3f, 0f, 0f, 0f);
            gameObject.SetActive(active);
        }
        else
        {
            if (!(_activeAniInfo._isChanging && _activeAniInfo._targetV == 0f))
            {
                MyUtil.InitValueWithTimeRatio(ref _activeAniInfo, 1f, _smallScale, 0.3f, 0f, 0f, 0f);
            }

            // Editor에서는 바로 비활성화 시킴.
            #if UNITY_EDITOR
            gameObject.SetActive(active);
            #endif
        }
    }

    private void UpdateActiveAnimation()
    {
        if (_activeAniInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _activeAniInfo, Time.deltaTime, true);

            _rt.localScale = new Vector3(_activeAniInfo._currentV, _activeAniInfo._currentV, _activeAniInfo._currentV);

            if (!_activeAniInfo._isChanging && _activeAniInfo._targetV == 0f)
            {
                gameObject.SetActive(false);
            }
            else
            {
                _activeTime = 3f;
            }
        }
    }
}
