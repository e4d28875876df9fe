/*
 * Shows the character skins as a ring of archers around a centre object and rotates the ring to
 * step between them. Awake spawns one archer per skin from PCSkinListMgr, spaced evenly over 90
 * degrees, and hides all but the selected skin. SetActiveList grows the other skins in from zero
 * scale and later shrinks and hides them. StartMoveLeft and StartMoveRight start a rotation tween
 * that UpdateMove advances each frame. When the tween ends, the new skin becomes current, the
 * touch panel is pointed at its MainMenuPCCtrl, and NoticeRotationEnd subscribers receive its
 * index.
 */
using UnityEngine;
using UnityEngine.UI;

// PC 돌림판 컨트롤
public class PCListCtrl : MonoBehaviour
{
    public delegate void NoticeRotationEnd(int currentIdx);
    /// <summary>
    /// currentIdx is the skin the ring rests on; targetIdx is where the running rotation is
    /// heading, and it equals currentIdx when the ring is idle.
    /// </summary>
    private struct SkinListCtrlInfo
    {
        public int currentIdx;
        public int targetIdx;
        public MyUtil.ChangeValueWithTimeRatioInfo rotationAniInfo;
        public float angle;

        public MyUtil.ChangeValueWithTimeRatioInfo scaleAniInfo;
    }

    public GameObject _basePCObject;

    /// <summary>
    /// World Y heading copied from the template archer; the front skin is held at this heading
    /// while the ring turns.
    /// </summary>
    private float _skinFrontYAngle;
    
    private const float angleMax = 90;

    public GameObject _pcTouchPanel;
    private MainMenuPCTouchPanel _pcTouchPanelCtrl;

    public GameObject _pcSkinListMgrPrefab;
    private PCSkinListMgr _pcSkinListMgr;

    

    public float _pcToPcRange = 2.2f; // pc간서 간거리

    public GameObject _pcListCenter;
    private GameObject[] _pcListArr;

    private SkinListCtrlInfo _skinListCtrInfo;

    private NoticeRotationEnd _NoticeRotationEnd;

    private void Awake()
    {

        _pcSkinListMgr = _pcSkinListMgrPrefab.GetComponent<PCSkinListMgr>();
        _pcTouchPanelCtrl = _pcTouchPanel.GetComponent<MainMenuPCTouchPanel>();
        // One slot per skin; the template archer is hidden in Start and is not part of the ring.
        _pcListArr = new GameObject[_pcSkinListMgr.GetCount()];

        _skinFrontYAngle = _basePCObject.transform.rotation.eulerAngles.y;

        float skinListAngle = angleMax;
        
        float pcCountF = _pcListArr.Length - 1;
        // The ring is only built when there are at least two skins, since the spacing divides 90
        // degrees by Length - 1.
        if (pcCountF > 0.0f)
        {
            skinListAngle = angleMax / (_pcListArr.Length-1);
            _skinListCtrInfo.angle = skinListAngle;

            float radian = skinListAngle * Mathf.Deg2Rad;
            // The radius is chosen so neighbouring skins are _pcToPcRange apart, using chord =
            // r·sqrt(2(1 − cos θ)). With 4 skins the step is 30 degrees and the radius is about
            // 2.2 / 0.518 ≈ 4.25.
            float dist = _pcToPcRange / Mathf.Sqrt(2 * (1 - Mathf.Cos(radian)));


            Vector3 parentPos = _basePCObject.transform.position;
            _pcListCenter.transform.position = new Vector3(parentPos.x, parentPos.y, parentPos.z + dist);

            // Each child starts from local (0,0,-dist), the template's side of the centre, and is
            // turned one more step per index.
            Vector3 originPos = new Vector3(0f, 0f, -dist);

            for (int i = 0; i < _pcListArr.Length; i++)
            {
                GameObject child = Instantiate(_pcSkinListMgr.GetMainMenuPCSkinPrefab(i), _pcListCenter.transform);
                _pcListArr[i] = child;

                child.transform.localPosition = MyUtil.RotateVectorYAngle(originPos, -skinListAngle * i);
                // Only the selected skin stays visible until the list is opened.
                if (DataMgr.Instance.GetSelectedSkin() != i)
                {
                    child.SetActive(false);
                }
            }

        }

        Init();
    }

    private void Start()
    {
        _basePCObject.SetActive(false);
        _pcTouchPanelCtrl.ChangePCCtrl(_pcListArr[_skinListCtrInfo.currentIdx].GetComponent<MainMenuPCCtrl>());


    }

    public void Init()
    {
        // Falls back to skin 0 if the saved selection is not unlocked.
        if(DataMgr.Instance.GetSkinOpen( DataMgr.Instance.GetSelectedSkin()))
        {
            _skinListCtrInfo.currentIdx = DataMgr.Instance.GetSelectedSkin();
        }
        else
        {
            _skinListCtrInfo.currentIdx = 0;
        }
        _skinListCtrInfo.targetIdx = _skinListCtrInfo.currentIdx;

        // Rotating the centre by the same step used for placement puts the chosen index at rest
        // without a tween.
        _pcListCenter.transform.rotation = Quaternion.Euler(0f, _skinListCtrInfo.angle * _skinListCtrInfo.currentIdx, 0f);
        _skinListCtrInfo.rotationAniInfo._isChanging = false;
        _skinListCtrInfo.scaleAniInfo._isChanging = false;

        _pcTouchPanelCtrl.ChangePCCtrl(_pcListArr[_skinListCtrInfo.currentIdx].GetComponent<MainMenuPCCtrl>());
        RotationCurrentPC(_skinFrontYAngle);
    }

    private void Update()
    {
        UpdateMove();

        if(_skinListCtrInfo.scaleAniInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _skinListCtrInfo.scaleAniInfo, Time.deltaTime, true);

            // The selected skin is excluded so it stays at full size while the others scale.
            SetScale( _skinListCtrInfo.scaleAniInfo._currentV, DataMgr.Instance.GetSelectedSkin());

            // After a shrink finishes, every skin but the selected one is deactivated again,
            // restoring the state Awake left.
            if(_skinListCtrInfo.scaleAniInfo._isChanging == false &&
                _skinListCtrInfo.scaleAniInfo._targetV == 0f)
            {
                for (int i = 0; i < _pcListArr.Length; i++)
                {
                    if (DataMgr.Instance.GetSelectedSkin() != i)
                    {
                        _pcListArr[i].SetActive(false);
                    }
                }
            }
        }
    }

    public int GetTargetIdx()
    {
        return _skinListCtrInfo.targetIdx;
    }

    public bool NowMoving()
    {
        if(_skinListCtrInfo.rotationAniInfo._isChanging)
        {
            return true;
        }

        return false;
    }

    public void SetActiveList(bool active)
    {
        if (active)
        {
            Init();
            // The other skins are switched on at zero scale so the grow tween starts from nothing.
            for (int i = 0; i < _pcListArr.Length; i++)
            {
                if (_skinListCtrInfo.currentIdx != i)
                {
                    _pcListArr[i].SetActive(true);
                    _pcListArr[i].transform.localScale = Vector3.zero;
                }
            }

            MyUtil.InitValueWithTimeRatio(ref _skinListCtrInfo.scaleAniInfo, 0f, 1f, 0.3f, 0.5f, 0.05f,0.7f);
        }
        else
        {
            MyUtil.InitValueWithTimeRatio(ref _skinListCtrInfo.scaleAniInfo, 1f, 0f, 0.4f ,0f, 0f, 0f);

            // Closing also rotates the ring back to the selected skin, even if the player browsed
            // away. targetIdx is set so that RotationCurrentPC keeps that skin facing front during
            // the turn.
            MyUtil.InitValueWithTimeRatio(ref _skinListCtrInfo.rotationAniInfo, _pcListCenter.transform.eulerAngles.y, _skinListCtrInfo.angle * DataMgr.Instance.GetSelectedSkin(), 0.4f, 0f, 0.1f, 0.7f);
            _skinListCtrInfo.targetIdx = DataMgr.Instance.GetSelectedSkin();
        }
       
    }

    public void SetScale(float scale, int excludeIdx)
    {
        for (int i = 0; i < _pcListArr.Length; i++)
        {
            if (excludeIdx != i)
            {
                _pcListArr[i].transform.localScale = Vector3.one * scale;
            }

        }
    }

    public void AddNoticeRotationEnd(NoticeRotationEnd func)
    {
        _NoticeRotationEnd += func;
    }

    public void DeleteNoticeRotationEnd(NoticeRotationEnd func)
    {
        _NoticeRotationEnd -= func;
    }

    public void StartMoveLeft()
    {
        if(_skinListCtrInfo.targetIdx > 0)
        {
            _skinListCtrInfo.targetIdx = _skinListCtrInfo.targetIdx -1;
            float currentYAngle = _pcListCenter.transform.eulerAngles.y;

            MyUtil.InitValueWithTimeRatio(ref _skinListCtrInfo.rotationAniInfo, currentYAngle, _skinListCtrInfo.angle * _skinListCtrInfo.targetIdx, 0.4f,0f, 0.1f, 0.7f);
        }
        else
        {
            // At the first skin there is nowhere to go, so start and end are the same angle. The
            // offset argument is 4% of the step and negative here: for a 30-degree step, −1.2
            // degrees.
            float currentYAngle = _pcListCenter.transform.eulerAngles.y;
            MyUtil.InitValueWithTimeRatio(ref _skinListCtrInfo.rotationAniInfo, currentYAngle, currentYAngle, 0.2f, 0.0f, -_skinListCtrInfo.angle * 0.04f, 0.3f);
        }
    }

    public void StartMoveRight()
    {
        if(_skinListCtrInfo.targetIdx < _pcListArr.Length - 1)
        {
            _skinListCtrInfo.targetIdx = _skinListCtrInfo.targetIdx + 1;
            float currentYAngle = _pcListCenter.transform.eulerAngles.y;

            MyUtil.InitValueWithTimeRatio(ref _skinListCtrInfo.rotationAniInfo, currentYAngle, _skinListCtrInfo.angle * _skinListCtrInfo.targetIdx, 0.4f, 0f, 0.1f, 0.7f);
        }
        else
        {
            // Mirror of the left edge case, with a positive offset.
            float currentYAngle = _pcListCenter.transform.eulerAngles.y;
            MyUtil.InitValueWithTimeRatio(ref _skinListCtrInfo.rotationAniInfo, currentYAngle, currentYAngle, 0.2f, 0.0f, _skinListCtrInfo.angle * 0.04f, 0.3f);
        }
    }

    public void UpdateMove()
    {
        if (_skinListCtrInfo.rotationAniInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _skinListCtrInfo.rotationAniInfo, Time.deltaTime, true);

           
            _pcListCenter.transform.rotation = Quaternion.Euler(0f, _skinListCtrInfo.rotationAniInfo._currentV, 0f);
            // Resets the target skin to the front heading each frame so it does not spin with the
            // ring.
            RotationCurrentPC(_skinFrontYAngle);

            if (_skinListCtrInfo.rotationAniInfo._isChanging == false)
            {
                // currentIdx and the touch panel only switch once the tween has finished, so drags
                // during the turn still reach the previous skin.
                _skinListCtrInfo.currentIdx = _skinListCtrInfo.targetIdx;
                _pcTouchPanelCtrl.ChangePCCtrl(_pcListArr[_skinListCtrInfo.currentIdx].GetComponent<MainMenuPCCtrl>());

                _NoticeRotationEnd(_skinListCtrInfo.currentIdx);
            }
        }
    }

    public void RotationCurrentPC(float yAngle)
    {
        // Uses targetIdx, so during a move it is the skin being moved to that gets the heading.
        _pcListArr[_skinListCtrInfo.targetIdx].transform.rotation = Quaternion.Euler(0f, yAngle, 0f);
    }

    public void AddCurrentPcAnge(float yAngle)
    {
        _pcListArr[_skinListCtrInfo.targetIdx].transform.rotation = Quaternion.Euler(0f, _pcListArr[_skinListCtrInfo.targetIdx].transform.eulerAngles.y + yAngle, 0f);
    }
}
