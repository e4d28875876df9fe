/*
 * Drives the archer from joystick input. Each frame Update reads the stick and turns it into
 * control events (FirstSet, DragBack, DragFoward, FirstAim, Aim, Release, Cancel). It passes them
 * through ShotController, which records them for replays and then changes flags, animator
 * parameters and the target angle. Turning is eased over a short fixed time in
 * RotatePCAngleToInputAngle, and the trajectory and spread lines, the bow string and the shadow
 * follow the same state. The shot itself happens when ShotArrow is called, which spawns the main
 * arrow and one extra arrow per spread line; the after-shot animator state then puts a new arrow
 * in hand and redraws the bow. Damage, ExplosionDamage and Recover move the player between the
 * Live, Dying and Dead states, and a fixed pool of footprints is reused in turn.
 */
using UnityEngine;
using UnityEngine.AI;

public class PlayerCtrl : MonoBehaviour
{
    /// <summary>
    /// Control events made from the joystick. Each is recorded for replays as its integer value, so
    /// reordering the members would change what already-recorded data means.
    /// </summary>
    public enum PlayerControlType
    {
        None,
        FirstSet,
        FirstAim,
        Aim,
        DragBack,
        DragFoward,
        Release,
        Cancel
    }

    /// <summary>
    /// Damage moves Live to Dying, ExplosionDamage sets Dead directly, and Recover returns any
    /// non-Live state to Live.
    /// </summary>
    public enum PlayerDeadState
    {
        Live,     //살아있는 상태
        Dying,    //죽어가는 상태
        Dead,     //완전히 죽은 상태
    }

    /// <summary>
    /// Seconds that one eased turn takes in RotatePCAngleToInputAngle; shared by all instances.
    /// </summary>
    static float _rotationTime = 0.04f;

    bool _bNowPause = false;        //일시 정지 상태
    bool _goOut = false;

    PlayerDeadState _eDeadState;
    /// <summary>
    /// Set by Recover and cleared only by OffRecoverImmotal; while it is true, Damage does nothing.
    /// </summary>
    bool _recoverImmotal = false;     //회복 후 일정시간 무적상태

    //조작 관련
    bool _bFirstSet;
    bool _bDragForward;
    bool _bIsRotationPossible;
    /// <summary>
    /// Stick angle from the previous aim step; the next relative step turns by the difference from
    /// it, not by the absolute stick angle.
    /// </summary>
    float _detailedAngle_beforeAngle;
    float _targetAngle;          //현재 각도 -> 이동해야할 각도
    float _targetAngleInterval;  //이동해야할 각도
    /// <summary>
    /// Time into the current eased turn, capped at _rotationTime.
    /// </summary>
    float _movingTime;
    /// <summary>
    /// Set on Release. While it is true, eased turning is held and SetAngle queues the angle
    /// instead of snapping, until ResetWaitShotFlag clears it.
    /// </summary>
    bool _nowWaitShotChangeAngle;

    //해당 스테이지에 맞는 시작, 도착 위치
    public GameObject _hidePosition;
    public GameObject _firePosition;
    public GameObject _outPosition;

    Vector3 _fireToHideVector;    //PC 시작위치에서 사격위치까지 이동해야하는 벡터
    /// <summary>
    /// Fire position minus hide position, the exact opposite of _fireToHideVector.
    /// </summary>
    Vector3 _hideToFireVector;
    Vector3 _outPositionPoint;    

    Transform _playerTr;
    NavMeshAgent _nvAgent;

    public GameObject _modelRoot;

    //죽는 피격모션 시 오브젝트 갯수가 반으로 덜림
    public GameObject _modelPelvis;
    /// <summary>
    /// Pelvis local pose captured in Awake so Recover can undo what the ragdoll moved.
    /// </summary>
    Vector3 _pelvisPos;
    Quaternion _pelvisRot;

    public GameObject _leftFoot;
    public GameObject _rightFoot;
    public GameObject _footMarkPrefab;
    /// <summary>
    /// Fixed pool of footprints reused round-robin; see GetFootMarkObject.
    /// </summary>
    GameObject[] _footMarkPool;
    int _currentFootMarkPoolIndex;

    public GameObject _underShadow;

    //애니메이션 정보
    Animator _animator;

    /// <summary>
    /// Last event passed to ShotController in Play mode, used to drop repeated DragFoward records.
    /// </summary>
    PlayerControlType _beforeControlType;

    public GameObject _rightHand;
    public GameObject _inHandBow;
    bool _nowHandEmpty;   //손에서 화살이 없을 수 있음.
    BowCtrl _inHandBowCtrl;

    public GameObject _inHandArrow;
    /// <summary>
    /// Local pose of the hand arrow captured in Awake and restored by Recover.
    /// </summary>
    Vector3 _inHandArrowPosition;
    Quaternion _inHandArrowRot;

    /// <summary>
    /// Arrows shown in the quiver; SetInBoxArrowActive shows the first N of them.
    /// </summary>
    public GameObject[] _inBoxArrows;

    //화살, 각도 보정 관련
    public GameObject _arrow;
    public GameObject _shotPoint;
    /// <summary>
    /// Local yaw of the shot point, captured in Start and subtracted from stick angles so that the
    /// shot point, not the body, turns to the aimed direction.
    /// </summary>
    float _shotAngle;

    //궤적 라인 관련
    public GameObject _trajectoryLine;
    LineRenderer _trajectoryLineRenderer;
    /// <summary>
    /// While true, requests to show the trajectory line are only stored in
    /// _nextTrajectoryLineActive, and Cancel skips its tCancel trigger.
    /// </summary>
    public bool _nowDodgeBackward;
    public bool _nextTrajectoryLineActive;
    Material _trajectoryLineMaterial;
    /// <summary>
    /// Animated texture scale of the trajectory lines, started by SetDetailedAngle and stepped in
    /// Update.
    /// </summary>
    MyUtil.ChangeValueWithSpeedInfo _trajectoryLineDetailShotAniInfo;
    /// <summary>
    /// Texture tile X of the line material at Start; this is the normal scale that SetDetailedAngle
    /// returns to.
    /// </summary>
    float _trajectoryLineTileX;

    //멀티샷 추가궤적라인 관련
    GameObject[] _multiShotLine;
    LineRenderer[] _multiShotLineRenderer;
    Material[] _multiShotLineMaterial;
    /// <summary>
    /// Animated spread angle of the multi-shot lines, stepped in Update and reused by ShotArrow to
    /// turn the extra arrows.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _multiShotAngleInfo;
    /// <summary>
    /// True when the multi-shot skill was active as rotation was switched on; ShotArrow then fires
    /// the extra arrows.
    /// </summary>
    bool _isMultiShotDraw;

    //플레이어 물리 처리
    Rigidbody[] _rbody;

    //화살관리
    int _shotCount;

    /// <summary>
    /// Animator speed saved by Pause and restored by Resume.
    /// </summary>
    float _beforeAniSpeed = 1f;

    /// <summary>
    /// Agent stop state saved by Pause, so Resume restores it rather than always restarting the
    /// agent.
    /// </summary>
    bool _nvAgentBeforeStop = true;
    /// <summary>
    /// True until a strong pull issues FirstAim. It is set back to true on every weak input, so the
    /// next strong pull starts a fresh absolute aim.
    /// </summary>
    bool _bIsFirstAngleSet = true;

    /// <summary>
    /// Threshold on the squared stick length, scaled by the joystick scale setting. With a scale of
    /// 1 the stick must reach about 0.68 of full length (0.68 squared is about 0.46) to count as
    /// drawing.
    /// </summary>
    float _drawLenth = 0.46f;

    bool _nowDrawBow = true;
    /// <summary>
    /// Last stick vector; input is acted on only when it changes.
    /// </summary>
    Vector3 _beforeInput = Vector3.up;

    void Awake()
    {
        _nvAgent = GetComponent<NavMeshAgent>();

        // Every Rigidbody in the hierarchy forms the ragdoll; they start kinematic so the animator
        // drives the body.
        _rbody = GetComponentsInChildren<Rigidbody>();
        SetRagdoll(false);

        _inHandBowCtrl = _inHandBow.GetComponent<BowCtrl>();

        //궤적 라인
        _trajectoryLineRenderer = _trajectoryLine.GetComponent<LineRenderer>();
        _trajectoryLine.SetActive(false);

        //멀티샷 추가궤적라인 초기화. 따로 투명한 게임오브젝트 만들어 둬도 됨.
        if (DataMgr.Instance.GetSkillMultiShotCount() > 0)
        {
            // One extra line is cloned from the trajectory line for each multi-shot count, under
            // the same parent. With a count of zero the array stays null, and every later use
            // checks for null.
            _multiShotLine = new GameObject[DataMgr.Instance.GetSkillMultiShotCount()];
            for (int i = 0; i < _multiShotLine.Length; i++)
            {
                _multiShotLine[i] = Instantiate(_trajectoryLine, _trajectoryLine.transform.parent);
                _multiShotLine[i].SetActive(false);
            }
        }
        else
        {
            _multiShotLine = null;
        }

        // Both value animations start idle so Update does not step them before they are started.
        _multiShotAngleInfo._isChanging = false;
        _trajectoryLineDetailShotAniInfo._isChanging = false;

        InitFootMakrPool();

        _shotCount = 0;
        _beforeControlType = PlayerControlType.None;

        _recoverImmotal = false;

        // Capture the rest poses now, before any ragdoll can move them.
        _pelvisPos = _modelPelvis.transform.localPosition;
        _pelvisRot = _modelPelvis.transform.localRotation;

        _inHandArrowPosition = _inHandArrow.transform.localPosition;
        _inHandArrowRot = _inHandArrow.transform.localRotation;

        _nowHandEmpty = false;

        _eDeadState = PlayerDeadState.Live;
    }

    void Start()
    {
        _playerTr = gameObject.GetComponent<Transform>();
        _animator = gameObject.GetComponent<Animator>();

        //시작할 때 에디터에서  설정해둔 PC시작위치로 세팅
        _hidePosition.transform.rotation = _playerTr.rotation;

        //시작위치와 공격위치가 너무 가까우면 겹치게 만듬.
        if (Vector3.Distance(_firePosition.transform.position, _hidePosition.transform.position) < 0.1f)
        {
            // Snapping near-equal positions makes the difference below exactly zero, which
            // InitControlInfo needs in order to choose the same-position animation.
            _firePosition.transform.position = _hidePosition.transform.position;
        }

        //공격할 때 플레이어 이동할 벡터
        _fireToHideVector = _hidePosition.transform.position - _firePosition.transform.position;
        _hideToFireVector = _firePosition.transform.position - _hidePosition.transform.position;

        //탈출 시 이동해야할 위치
        if (_outPosition != null)
        {
            _outPositionPoint = _outPosition.transform.position;
        }

        // Reading Renderer.material gives each line its own material instance, so the scrolling
        // and scaling in Update change only these lines.
        _trajectoryLineMaterial = _trajectoryLine.GetComponent<LineRenderer>().material;
        _trajectoryLineTileX = _trajectoryLineMaterial.mainTextureScale.x;

        //멀티샷 추가궤적라인 초기화. 따로 투명한 게임오브젝트 만들어 둬도 됨.
        if (_multiShotLine != null && _multiShotLine.Length > 0)
        {
            _multiShotLineRenderer = new LineRenderer[_multiShotLine.Length];
            _multiShotLineMaterial = new Material[_multiShotLine.Length];
            for (int i = 0; i < _multiShotLine.Length; i++)
            {
                _multiShotLineRenderer[i] = _multiShotLine[i].GetComponent<LineRenderer>();
                _multiShotLineMaterial[i] = _multiShotLineRenderer[i].material;
            }
        }

        //화살 정보
        _shotAngle = _shotPoint.transform.localEulerAngles.y;

        //통에 있는 화살 숨김
        SetInBoxArrowActive(InGameMgr.instance.GetMaxArrowCount() - 1);

        InitControlInfo();

        // Start with the string following the right hand, if arrows remain.
        SetDrawBow(true);

        _goOut = false;

        if (InGameMgr.instance.NowDefenceMode())
        {
            // In defence mode the navigation agent is disabled, and Pause and Resume skip it.
            _nvAgent.enabled = false;
        }

    }

    // Update is called once per frame
    void Update()
    {
        //궤적 라인 애니메이션
        if (_trajectoryLine.activeSelf == true)
        {
            // The main line's texture scrolls three times as fast as the spread lines below; each
            // offset is 1 minus the value from MyUtil.GetRepeatValue01.
            float checkTime = MyTime.Instance.GetGameTime() * 3.0f;
            _trajectoryLineMaterial.mainTextureOffset =
                                new Vector2(1.0f - MyUtil.GetRepeatValue01(checkTime), 0.0f);

            if (_multiShotLine != null)
            {
                checkTime = MyTime.Instance.GetGameTime();
                for (int i = 0; i < _multiShotLineMaterial.Length; i++)
                {
                    _multiShotLineMaterial[i].mainTextureOffset =
                        new Vector2(1.0f - MyUtil.GetRepeatValue01(checkTime), 0.0f);
                }
            }

            //상세 조준 시 궤적 라인 변경
            if (_trajectoryLineDetailShotAniInfo._isChanging)
            {
                // Scale X comes from the speed-based animation and is copied to the spread lines
                // so that all lines keep the same texture scale.
                MyUtil.UpdateValueWithSpeed(ref _trajectoryLineDetailShotAniInfo, InGameMgr.instance.GetInGameDeltaTime());
                Vector2 scale = new Vector2(_trajectoryLineDetailShotAniInfo._currentV, 1.0f);
                _trajectoryLineMaterial.mainTextureScale = scale;

                if (_multiShotLine != null)
                {
                    for (int i = 0; i < _multiShotLineMaterial.Length; i++)
                    {
                        _multiShotLineMaterial[i].mainTextureScale = scale;
                    }
                }
            }
        }

        //멀티 샷 ON/OFF
        if (_multiShotAngleInfo._isChanging)
        {
            // Each spread line is set to the current spread angle, with even indices on one side
            // and odd indices on the other.
            MyUtil.UpdateValueWithTimeRatio(ref _multiShotAngleInfo, InGameMgr.instance.GetInGameDeltaTime());
            for (int i = 0; i < _multiShotLine.Length; i++)
            {
                _multiShotLine[i].transform.localEulerAngles = new Vector3(0.0f, _multiShotAngleInfo._currentV * GetMultiShotDirection(i), 0.0f);
            }
        }

        // Input is read before the eased turn, so a new target angle starts turning in the same
        // frame.
        AnalysisJoysticInput();

        RotatePCAngleToInputAngle();

        SyncBowStringToRightHand();

        UpdateUnderShadowPosition();
    }

    public void SetHandEmptyFlag(bool empty)
    {
        _nowHandEmpty = empty;
    }

    public bool GetHandEmptyFlag()
    {
        return _nowHandEmpty;
    }

    //손발 그림자 관리
    public void SetActiveUnderShadow(bool active)
    {
        _underShadow.SetActive(active);
        if (active == true)
        {
            // Showing the shadow places it at once instead of waiting for the next Update.
            UpdateUnderShadowPosition();

        }
    }

    void UpdateUnderShadowPosition()
    {
        if (_underShadow.activeSelf == true)
        {
            //양 발로 그림자 위치 조정
            Vector3 newPos = _leftFoot.transform.position - (_leftFoot.transform.position - _rightFoot.transform.position) * 0.5f;
            _underShadow.transform.position = new Vector3(newPos.x, transform.position.y + 0.1f, newPos.z);
        }
    }

    void InitFootMakrPool()
    {
        // Twenty footprints; the twenty-first footprint reuses the oldest one.
        int poolCount = 20;
        _footMarkPool = new GameObject[poolCount];

        for (int i = 0; i < _footMarkPool.Length; i++)
        {
            _footMarkPool[i] = Instantiate(_footMarkPrefab, transform.parent);
            _footMarkPool[i].SetActive(false);
        }

        // Starts at -1 so the first GetFootMarkObject call returns index 0.
        _currentFootMarkPoolIndex = -1;
    }

    //사용할 수 있는 발자국 게임오브젝트를 받아옴
    GameObject GetFootMarkObject()
    {
        // Round-robin: with 20 slots the indices run 0, 1 … 19, 0; the reused footprint is simply
        // moved and shown again.
        _currentFootMarkPoolIndex = (_currentFootMarkPoolIndex + 1) % _footMarkPool.Length;
        return _footMarkPool[_currentFootMarkPoolIndex];
    }

    public void CreateFootMark(GameObject footObject)
    {
        GameObject footMarkObject = GetFootMarkObject();
        // Footprints are placed at a fixed height of 0.05, whatever the foot's own height.
        footMarkObject.transform.position = new Vector3(footObject.transform.position.x, 0.05f, footObject.transform.position.z);
        footMarkObject.SetActive(true);
    }

    public void CreatLeftFootMark()
    {
        CreateFootMark(_leftFoot);
    }

    public void CreatRightFootMark()
    {
        CreateFootMark(_rightFoot);
    }

    public float GetMultiShotDirection(int lineIdx)
    {
        if (lineIdx % 2 == 0)
            return -1.0f;
        else
            return 1.0f;
    }

    public void SetDrawBow(bool bDraw)
    {
        _nowDrawBow = bDraw;
        // Turning drawing off returns the string to its rest point and sets the draw blend to
        // zero. Turning it on attaches the string to the hand only if an arrow remains, but
        // _nowDrawBow is set either way, so SyncBowStringToRightHand follows the hand from then
        // on.
        if (bDraw == false)
        {
            _inHandBowCtrl.RecoverLineCenterLocalPosition();
            _inHandBowCtrl.SetDrawBlendFloat(0.0f);
        }
        else if (InGameMgr.instance.GetHaveArrowCount() > 0)
        {
            _inHandBowCtrl.SetLineCenterPosition(_rightHand.transform.position);
        }
    }

    //오른손 위치의 변화가 있으면 활시위도 변경
    public void SyncBowStringToRightHand()
    {
        if (_nowDrawBow == true)
        {
            // The string is moved and the draw blend updated only when the hand has moved, which
            // skips the bow calls while the hand is still.
            if (_inHandBowCtrl.GetLineCenterPosition() != _rightHand.transform.position)
            {
                _inHandBowCtrl.SetLineCenterPosition(_rightHand.transform.position);
                _inHandBowCtrl.BlendDrawAnimation();
            }
        }
    }

    void SetInBoxArrowActive(int activeCount)
    {
        // Shows the first activeCount quiver arrows and hides the rest; a count of zero or less
        // hides all of them, and a count at or above the array length shows all of them.
        for (int i = 0; i < _inBoxArrows.Length; i++)
        {
            if (i < activeCount)
            {
                _inBoxArrows[i].SetActive(true);
            }
            else
            {
                _inBoxArrows[i].SetActive(false);
            }
        }
    }

    void InitControlInfo()
    {
        _bFirstSet = false;
        _bDragForward = false;
        SetRotationPossible(false);

        _bIsFirstAngleSet = true;

        _targetAngle = gameObject.transform.rotation.eulerAngles.y;
        _targetAngleInterval = 0.0f;  //이동해야할 각도
        _movingTime = 0.0f;

        _nextTrajectoryLineActive = false;

        //공격 위치가 시작 위치와 같으면 배회하는 애니메이션 실행
        if (_fireToHideVector.x == 0.0f && _fireToHideVector.z == 0.0f)
        {
            _animator.SetBool("bSamePosition", true);
        }

    }

    public bool IsPause()
    {
        return _bNowPause;
    }

    public void Pause()
    {
        _bNowPause = true;
        // The current speed is saved before freezing the animator so that Resume can restore it.
        _beforeAniSpeed = _animator.speed;
        _animator.speed = 0;

        if (_nvAgent.enabled == true)
        {
            _nvAgentBeforeStop = _nvAgent.isStopped;

            _nvAgent.isStopped = true;
        }
    }

    public void Resume()
    {
        _bNowPause = false;
        _animator.speed = _beforeAniSpeed;

        if (_nvAgent.enabled == true)
        {
            _nvAgent.isStopped = _nvAgentBeforeStop;
        }
    }


    float GetCurveXPos(float m)
    {
        //곡선 궤적
        // Both figures are divided by 0.5, and sec is m divided by totalSec. For example, if
        // _speed were 10 and _curveSpeed 2, totalSec is 20 and startSpeed is 4, so point 10 gives
        // sec 0.5 and an offset of 0.5 × 4 × 0.25 = 0.5.
        float totalSec = ArrowCtrl._speed / 0.5f;     //화살 총 이동 시간
        float startSpeed = ArrowCtrl._curveSpeed / 0.5f;   //x축 곡선

        float sec = m / totalSec;

        // Only Left flips the sign; every other state bends the same way as Right.
        if (InGameMgr.instance.GetBentShotActiveState() == InGameMgr.BentShotActiveState.Left)
        {
            startSpeed = -startSpeed;
        }

        return 0.5f * startSpeed * (sec * sec);    //등가속도 운동
    }

    public void SetTrajectoryLineCurve(bool active)
    {
        if (active == true)
        {
            // Each line point i sits at z = i with its sideways bend. The same points are written
            // to every spread line, which then differ only by their own rotation.
            for (int i = 0; i < _trajectoryLineRenderer.positionCount; i++)
            {
                Vector3 pos = new Vector3(GetCurveXPos(i), 0, i);
                _trajectoryLineRenderer.SetPosition(i, pos);

                if (_multiShotLine != null)
                {
                    for (int j = 0; j < _multiShotLine.Length; j++)
                    {
                        _multiShotLineRenderer[j].SetPosition(i, pos);
                    }
                }
            }
        }
        else
        {
            // Straight line: every point lies on the z axis at distance i.
            for (int i = 0; i < _trajectoryLineRenderer.positionCount; i++)
            {
                Vector3 pos = new Vector3(0, 0, i);
                _trajectoryLineRenderer.SetPosition(i, pos);

                if (_multiShotLine != null)
                {
                    for (int j = 0; j < _multiShotLine.Length; j++)
                    {
                        _multiShotLineRenderer[j].SetPosition(i, pos);
                    }
                }
            }
        }
    }

    public void SetActiveTrajectoryLine(bool active)
    {
        // Hiding always happens at once, but showing during a backward dodge is only remembered in
        // _nextTrajectoryLineActive.
        if (_nowDodgeBackward == true && active == true)
        {
            _nextTrajectoryLineActive = true;
        }
        else
        {
            _nextTrajectoryLineActive = false;
            _trajectoryLine.SetActive(active);

            //멀티샷 추가궤적라인
            if (_multiShotLine != null)
            {
                for (int i = 0; i < _multiShotLine.Length; i++)
                {
                    if (active == true)
                    {
                        // Spread lines are shown only while the multi-shot skill is active, but
                        // they are always hidden.
                        if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.MultiShot))
                            _multiShotLine[i].SetActive(active);
                    }
                    else
                    {
                        _multiShotLine[i].SetActive(active);
                    }
                }
            }
        }
    }

    public void SetDetailedAngle(bool active)
    {
        if (active == true)
        {
            // Animates the texture scale toward 1.8 times the normal tile, or back to normal, at
            // speed 130. It starts from the current value, so a toggle partway through does not
            // jump.
            MyUtil.InitValueWithSpeed(ref _trajectoryLineDetailShotAniInfo, _trajectoryLineMaterial.mainTextureScale.x, _trajectoryLineTileX * 1.8f, 130.0f);
        }
        else
        {
            MyUtil.InitValueWithSpeed(ref _trajectoryLineDetailShotAniInfo, _trajectoryLineMaterial.mainTextureScale.x, _trajectoryLineTileX, 130.0f);
        }
    }

    public void SetRotationPossible(bool possible)
    {
        // Acts only on a change, so repeated calls with the same value do not restart the spread
        // animation or toggle the lines.
        if (possible != _bIsRotationPossible)
        {
            _bIsRotationPossible = possible;

            SetActiveTrajectoryLine(possible);

            if (_multiShotLine != null)
            {
                if (possible == true)
                {
                    if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.MultiShot))
                    {
                        _isMultiShotDraw = true;
                        // A spread animation that is already running is not restarted.
                        if (_multiShotAngleInfo._isChanging == false)
                        {
                            MyUtil.InitValueWithTimeRatio(ref _multiShotAngleInfo, 2.0f, DataMgr.Instance.PCMultishoAngle(),
                                1.5f, 0.0f, 0, 0.0f);
                        }
                    }
                    else
                    {
                        _isMultiShotDraw = false;
                    }
                }
                else
                {
                    // Only the spread animation stops. _isMultiShotDraw keeps its value, so a shot
                    // fired after release still uses the spread chosen while aiming.
                    _multiShotAngleInfo._isChanging = false;
                }
            }
        }
    }

    void AnalysisJoysticInput()
    {
        //리플레이 상태에서는 플레이어 조작 불가능
        if (InGameMgr.instance.NowReplay() == true || _goOut == true)
            return;

        // Three cases. First touch starts control. Lifting the stick ends it, with Release if it
        // was last drawn back or Cancel if it was last pushed forward. Holding it updates the aim.
        if (_bFirstSet == false && CnControls.CnInputManager.isJoystickUIOn == true)
        {
            //최초 입력 시
            ShotController(PlayerControlType.FirstSet);
        }
        else if (_bFirstSet == true && CnControls.CnInputManager.isJoystickUIOn == false)
        {
            //조작 끝날 시
            if (_bDragForward == false)
            {
                //발사 했을 때
                ShotController(PlayerControlType.Release);
            }
            else
            {
                //발사 안 했을 때
                ShotController(PlayerControlType.Cancel);
            }
        }
        else if (_bFirstSet == true)
        {
            //조작 중일 때
            Vector3 nowJoysticInput;

            nowJoysticInput.x = CnControls.CnInputManager.GetAxis("Horizontal");
            nowJoysticInput.y = CnControls.CnInputManager.GetAxis("Vertical");
            nowJoysticInput.z = 0.0f;

            // Only changed input is processed, so a stick held still sends no events.
            if (nowJoysticInput != _beforeInput)
            {
                //이전 플레이어 애니메이션 방향 정보
                _beforeInput = nowJoysticInput;

                //드래그 했나 앞으로 당겼나 체크
                float mag = nowJoysticInput.sqrMagnitude;
                // The squared length is compared directly with the scaled threshold to tell
                // drawing back from a weak or forward push.
                if (mag >= _drawLenth * DataMgr.Instance.GetJoystickScale())
                {
                    //화살 조준 시 입력이 일정 이상이면 궤적라인 활성화
                    CnControls.CnInputManager.SetDrawOn(true);
                    ShotController(PlayerControlType.DragBack);
                }
                else
                {
                    _bIsFirstAngleSet = true;

                    CnControls.CnInputManager.SetDrawOn(false);
                    ShotController(PlayerControlType.DragFoward);
                }

                if (_bIsRotationPossible == true)
                {
                    // Stick angle plus 180 points away from the pull, and then the shot point's
                    // local yaw is removed. For example, a stick angle of 90 with a shot yaw of 10
                    // gives 260.
                    float targetAngle = MyUtil.Get2DAngleFromVector(nowJoysticInput);

                    targetAngle = targetAngle + 180.0f - _shotAngle;

                    // The first strong pull after any weak input sets the angle absolutely through
                    // FirstAim; later pulls move it relatively through Aim.
                    if (_bIsFirstAngleSet == true)
                    {
                        if (mag >= _drawLenth * DataMgr.Instance.GetJoystickScale())
                        {
                            _bIsFirstAngleSet = false;

                            ShotController(PlayerControlType.FirstAim, targetAngle);

                            // FirstAim has just set _targetAngle to targetAngle, so the next
                            // relative step starts from here.
                            _detailedAngle_beforeAngle = _targetAngle;
                        }
                    }
                    else
                    {
                        if (mag >= _drawLenth * DataMgr.Instance.GetJoystickScale())
                        {
                            //조준상세 활성화 or 예민도 조절해야 할 시, 첫 입력값과 현재 입력값의 차이만큼 감도 조정후 플레이어 회전
                            if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.DetailedAngle) ||
                                DataMgr.Instance.GetJosystickSensitivity() < 1.0f)
                            {
                                // Relative turning: with DetailedAngle active and a stick
                                // sensitivity of 1, a 10 degree stick move turns the target 2
                                // degrees. Without the skill, a sensitivity below 1 scales the
                                // move in the same way.
                                float sensitivity = 1.0f;
                                if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.DetailedAngle) == true)
                                    sensitivity = 0.2f;

                                sensitivity = sensitivity * DataMgr.Instance.GetJosystickSensitivity();
                                float angleDelta = targetAngle - _detailedAngle_beforeAngle;

                                // A jump of more than 300 degrees is taken as a wrap past the
                                // 0/360 seam. It is replaced by 360 minus its size, against the
                                // direction of the raw difference (MyUtil.GetNomalizeV).
                                if (Mathf.Abs(angleDelta) > 300.0f)
                                {
                                    angleDelta = (Mathf.Abs(angleDelta) - 360) * MyUtil.GetNomalizeV(angleDelta);
                                }

                                ShotController(PlayerControlType.Aim, _targetAngle + angleDelta * sensitivity);
                            }
                            else
                            {
                                // At full sensitivity without the skill, the stick angle is used
                                // as it is.
                                ShotController(PlayerControlType.Aim, targetAngle);
                            }

                            // Stored on every step so the next step uses only the new movement.
                            _detailedAngle_beforeAngle = targetAngle;
                        }
                    }
                }
            }
        }
    }

    public void ResetWaitShotFlag()
    {
        _nowWaitShotChangeAngle = false;
    }

    public void SetAngle(float angle)
    {
        // When not held, this snaps to _targetAngle, which FirstAim sets to the same value just
        // before. While held after a release, the angle is queued through SetNextAngle and eased
        // once the hold is cleared.
        if (_nowWaitShotChangeAngle == false)
        {
            //즉시 값 변경
            _playerTr.rotation = Quaternion.Euler(Vector3.up * _targetAngle);
        }
        else
        {
            //서서히 값 변경
            SetNextAngle(angle);
        }
    }

    //다음 이동
    public void SetNextAngle(float targetAngle)
    {
        // Starts a new eased turn from the current yaw; the step size comes from
        // MyUtil.GetVelocityFasterToTarget.
        if (_playerTr.rotation.eulerAngles.y != targetAngle)
        {
            _movingTime = 0.0f;
            _targetAngle = targetAngle;
            _targetAngleInterval = MyUtil.GetVelocityFasterToTarget(_playerTr.rotation.eulerAngles.y, _targetAngle);
        }
    }

    public void RotatePCAngleToInputAngle()
    {
        // Runs only while a turn is pending and not held after a release.
        if (_targetAngleInterval != 0.0f && _nowWaitShotChangeAngle == false)
        {
            _movingTime += InGameMgr.instance.GetInGameDeltaTime();
            if (_movingTime > _rotationTime)
            {
                // After _rotationTime the turn snaps to the exact target and ends, so the curve
                // never leaves it short.
                _playerTr.rotation = Quaternion.Euler(Vector3.up * _targetAngle);
                _movingTime = _rotationTime;
                _targetAngleInterval = 0.0f;
            }
            else
            {
                // Yaw is the target minus the interval plus the interval times the curve value at
                // t divided by _rotationTime. A curve value of 0 gives the start yaw and 1 gives
                // the target.
                float wave = MyUtil.GetSignPatternValue(_movingTime / _rotationTime);
                _playerTr.rotation = Quaternion.Euler(Vector3.up * (_targetAngle - _targetAngleInterval + _targetAngleInterval * wave));
            }
        }
    }

    public Vector3 GetFireToHideVector()
    {
        return _fireToHideVector;
    }

    public Vector3 GetHideToFireVector()
    {
        return _hideToFireVector;
    }

    public void SetPosition(Vector3 position)
    {
        _playerTr.position = position;
    }

    public void SetRotation(Quaternion rotation)
    {
        _playerTr.rotation = rotation;
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        _playerTr.SetPositionAndRotation(position, rotation);
    }

    // 현재 플레이어의 생명상태를 리턴
    public PlayerDeadState GetDeadState()
    {
        return _eDeadState;
    }

    void SetRagdoll(bool isEnable)
    {
        for (int i = 0; i < _rbody.Length; i++)
        {
            // Kinematic bodies follow the animation; non-kinematic ones are left to physics.
            _rbody[i].isKinematic = !isEnable;
        }
    }

    public void Damage()
    {
        // Ignored unless the player is Live and not in post-recovery immunity, so repeated hits
        // while Dying or Dead do nothing.
        if (_eDeadState == PlayerDeadState.Live && _recoverImmotal == false)
        {
            _animator.SetTrigger("tHit");

            _eDeadState = PlayerDeadState.Dying;

            SoundMgr.Instance.PlayFX((int)SoundMgr.eFXAudioClips._playerHit, 1.0f);
        }
    }

    //플레이어 애니 트리거 모두 꺼줌.
    public void ClearAnimationTrigger()
    {
        _animator.ResetTrigger("tHit");
        _animator.ResetTrigger("tShot");
        _animator.ResetTrigger("tCancel");
        _animator.ResetTrigger("tRun");
        _animator.SetBool("bShot", false);
        _animator.SetBool("bDraw", false);
    }

    public void OffRecoverImmotal()
    {
        _recoverImmotal = false;
    }

    //회복
    public void Recover()
    {
        // Only a player who is not Live recovers; immunity then stays on until OffRecoverImmotal.
        if (_eDeadState != PlayerDeadState.Live)
        {
            _recoverImmotal = true;
            _eDeadState = PlayerDeadState.Live;

            //모델 위치 회복
            _modelRoot.transform.localPosition = Vector3.zero;
            _modelRoot.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            _modelPelvis.transform.localPosition = _pelvisPos;
            _modelPelvis.transform.localRotation = _pelvisRot;

            _inHandArrow.transform.localPosition = _inHandArrowPosition;
            _inHandArrow.transform.localRotation = _inHandArrowRot;

            SetRagdoll(false);

            // Old triggers and bools are cleared so that a queued hit or shot does not play over
            // the recovery.
            ClearAnimationTrigger();

            _animator.SetTrigger("tRecover");
            _animator.enabled = true;
        }
    }

    public void ExplosionDamage(float force, Vector3 center, float range)
    {
        // No state check: this kills from any state and hands the body to physics, with an
        // explosion force on every Rigidbody.
        _animator.enabled = false;
        _eDeadState = PlayerDeadState.Dead;
        SetRagdoll(true);

        for (int i = 0; i < _rbody.Length; i++)
        {
            _rbody[i].AddExplosionForce(force, center, range);
        }

        SoundMgr.Instance.PlayFX((int)SoundMgr.eFXAudioClips._playerHit, 1.0f);
    }

    public void HandOnArrow()
    {
        // A new arrow appears only if the hand is not flagged empty and arrows remain. The quiver
        // shows one fewer than the count, because the other arrow is in hand.
        if (GetHandEmptyFlag() == false)
        {
            if (InGameMgr.instance.GetHaveArrowCount() > 0)
            {
                SetInBoxArrowActive(InGameMgr.instance.GetHaveArrowCount() - 1);
                _inHandArrow.SetActive(true);
            }
        }
    }

    public int GetArrowCurveDirection()
    {
        // Returns 0 unless the bent-shot skill is active; then Left gives -1 and Right gives +1.
        if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.BentShot))
        {
            switch (InGameMgr.instance.GetBentShotActiveState())
            {
                case InGameMgr.BentShotActiveState.Off:
                    return 0;
                case InGameMgr.BentShotActiveState.Left:
                    return -1;
                case InGameMgr.BentShotActiveState.Right:
                    return 1;
            }
        }

        return 0;
    }

    public void ShotArrow()
    {
        // Needs a remaining arrow and control permission. Only one arrow is taken from the count,
        // even when the spread fires more.
        if (InGameMgr.instance.GetHaveArrowCount() > 0)
        {
            if (InGameMgr.instance.PossiblePCControl() == true)
            {
                InGameMgr.instance.UseArrow(1);
                GameObject arrowObject = Instantiate(_arrow, _shotPoint.transform.position, _shotPoint.transform.rotation);
                ArrowCtrl arrowCtrl = arrowObject.GetComponent<ArrowCtrl>();

                // The main arrow pierces only while the penetrate skill is active; spread arrows
                // take their own piercing count with no skill check.
                int maxPenetrateCount = DataMgr.Instance.GetSkillPenetrateMaxCount();
                if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.Penetrate) == false)
                {
                    maxPenetrateCount = 0;
                }

                arrowCtrl.SetCurve(GetArrowCurveDirection());
                arrowCtrl.SetID(_shotCount);
                arrowCtrl.SetMaxPenetrateCount(maxPenetrateCount);

                if (_isMultiShotDraw == true)
                {
                    for (int i = 0; i < _multiShotLine.Length; i++)
                    {
                        arrowObject = Instantiate(_arrow, _shotPoint.transform.position, _shotPoint.transform.rotation);
                        arrowCtrl = arrowObject.GetComponent<ArrowCtrl>();

                        arrowCtrl.SetCurve(GetArrowCurveDirection());
                        // The main arrow gets _shotCount as its ID and the spread arrows get the
                        // next numbers; with _shotCount 200 and two lines, the IDs are 200, 201
                        // and 202.
                        arrowCtrl.SetID(_shotCount + i + 1);
                        arrowCtrl.SetMaxPenetrateCount(DataMgr.Instance.GetSkillPenetrateMaxCount_MultiShotArrow());

                        // Each spread arrow is turned by the same angle and to the same side as
                        // its line.
                        arrowObject.transform.localEulerAngles += new Vector3(0.0f, _multiShotAngleInfo._currentV * GetMultiShotDirection(i), 0.0f);
                    }
                }
                _inHandArrow.SetActive(false);

                SoundMgr.Instance.StopFX((int)SoundMgr.eFXAudioClips._playerDrawing);
                SoundMgr.Instance.PlayFX((int)SoundMgr.eFXAudioClips._playerShot, 1.0f);

                // After firing, the bow string is released and aiming rotation is turned off.
                SetDrawBow(false);
                SetRotationPossible(false);

                _shotCount += 100;
            }
        }
    }

    public void GoOut()
    {
        // Without an out position nothing happens; otherwise _goOut blocks further joystick input.
        if (_outPosition != null)
        {
            _goOut = true;
            SetActiveTrajectoryLine(false);
            _nvAgent.SetDestination(_outPositionPoint);
            _nvAgent.isStopped = false;
            _animator.SetTrigger("tRun");
        }
    }

    public void SyncTargetAngle()
    {
        _playerTr.rotation = Quaternion.Euler(Vector3.up * _targetAngle);
    }

    public void ShotController(PlayerControlType eType, float angle = 0.0f)
    {
        // Recording happens only during live play, not during replay; the switch below runs in
        // both cases.
        if (InGameMgr.instance.NowReplay() == false)
        {
            if (InGameMgr.instance.GetInGameState() == InGameMgr.InGameState.Play && InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
            {
                // Every event is recorded except a DragFoward that repeats the previous event.
                if (_beforeControlType != PlayerControlType.DragFoward || eType != _beforeControlType)
                {
                    DataMgr.Instance._replayDataMgr.RecordData(InGameMgr.instance.GetPlayTime(), ReplayDataMgr.ReplayDataType.PCControl, (int)eType, angle);
                }
                _beforeControlType = eType;
            }
        }

        switch (eType)
        {
            case PlayerControlType.FirstSet:
                _bFirstSet = true;
                _animator.SetBool("bShot", false);
                break;
            case PlayerControlType.FirstAim:
                _targetAngle = angle;
                SetAngle(_targetAngle);
                // The first absolute aim also starts the camera zoom.
                InGameMgr.instance._cameraMgr.SetZoom(0.5f, 0.02f);
                break;
            case PlayerControlType.Aim:
                SetNextAngle(angle);
                break;
            case PlayerControlType.DragBack:
                _bDragForward = false;

                // The first drag back switches on rotation, which also shows the lines and starts
                // the spread.
                if (_bIsRotationPossible == false)
                {
                    SetRotationPossible(true);
                }
                SetActiveTrajectoryLine(true);
                _animator.SetBool("bDraw", true);
                _animator.ResetTrigger("tCancel");
                TutorialMgr.Instance.EndTutorial(TutorialData.CompleteType.Control);
                break;
            case PlayerControlType.DragFoward:
                SetActiveTrajectoryLine(false);
                _bDragForward = true;
                break;
            case PlayerControlType.Release:
                _bFirstSet = false;
                // Holds eased turning until ResetWaitShotFlag is called, while InitControlInfo
                // below resets the aim flags and turns rotation off.
                _nowWaitShotChangeAngle = true;

                // Shoots only if the bow was drawn; a release without a draw just ends control.
                if (_animator.GetBool("bDraw"))
                {
                    _animator.SetBool("bShot", true);
                    _animator.SetTrigger("tShot");
                }

                InGameMgr.instance._cameraMgr.SetZoomStop(true);
                InitControlInfo();
                break;
            case PlayerControlType.Cancel:
                _bFirstSet = false;
                _animator.SetBool("bDraw", false);
                _animator.SetBool("bShot", false);

                // During a backward dodge the cancel trigger is skipped.
                if (_nowDodgeBackward == false)
                {
                    _animator.SetTrigger("tCancel");
                }

                _bDragForward = false;

                // Cancel returns the camera zoom to normal.
                InGameMgr.instance._cameraMgr.SetZoom(1.0f, 0.0f);
                InitControlInfo();
                break;
            default:
                break;
        }
    }

}

//while문으로 불가. 하나의 클립마다 실행해줘야 함.
public class PlayerState_After_Shot : StateMachineBehaviour
{
    PlayerCtrl _pcCtrl;

    /// <summary>
    /// Runs when its animator state is entered: it clears the empty-hand flag and puts the next
    /// arrow in hand. The controller is found on a parent and kept for OnStateExit.
    /// </summary>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();

        _pcCtrl.SetHandEmptyFlag(false);
        _pcCtrl.HandOnArrow();
    }

    /// <summary>
    /// On leaving the state, the string follows the hand again, using the controller kept on enter.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl.SetDrawBow(true);
    }
}
