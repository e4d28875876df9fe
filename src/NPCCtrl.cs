/*
 * Drives one enemy NPC through its life: Awake caches components and the NavMeshAgent's base
 * values, and Start sizes a foot-mark pool and calls InitNPC, which builds the waypoint table and
 * a fresh NPCActionCtrl. While the NPC is alive and neither paused nor in a hit stop, each Update
 * hands control to that action controller. Once it is dead, Update runs the delayed ragdoll, the
 * after-death timer, the sinking into the ground and, if a leader's resurrection spell picked this
 * body, the regrow back to full size. Arrow triggers reach ReciveEventOnTriggerEnter, which picks
 * a death path by look type and calls SetDie; explosions enter through SetDieExplosion. Agent and
 * animator speeds are kept unscaled and multiplied by InGameMgr's game speed, and ChangeGameSpeed
 * reapplies them. Defence mode recycles instances through InitDefenceModeNPC and DeleteMob.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class NPCCtrl : MonoBehaviour
{
    /// <summary>
    /// Invoked with this NPC's id by SetDie and SetDieExplosion, after the agent is stopped and
    /// before the animator or ragdoll changes.
    /// </summary>
    public delegate void NoticeNPCDie(int npcID);

    /// <summary>
    /// Selects the death path in ReciveEventOnTriggerEnter. Small and Leader get weak-head blood,
    /// Big has a horn that can deflect an arrow, and Leader plays a hit animation instead of going
    /// ragdoll and can never be reborn.
    /// </summary>
    public enum NPCLookType
    {
        Normal,
        Small,
        Big,
        Leader,
        Sense,
        Stone
    }

    public enum NPCType
    {
        Normal,
        WeakHead
    }

    /// <summary>
    /// Only Resurrection is read in this class. It lets PossibleResurrectionSpell succeed and keeps
    /// spell effect slot 1 visible in InitRessurectionEffect.
    /// </summary>
    public enum NPCResponse
    {
        None,
        Stop,
        StopAndSee,
        Go,
        Resurrection
    }

    /// <summary>
    /// Values act as bits: Sight is 1, Hearing is 2 and SightAndHearing is 3. So the test
    /// `(_npcSense &amp; NPCSense.Sight) != 0` in InitNPC passes for both Sight (1 &amp; 1) and
    /// SightAndHearing (3 &amp; 1).
    /// </summary>
    public enum NPCSense
    {
        None,
        Sight,
        Hearing,
        SightAndHearing
    }

    /// <summary>
    /// Changes the foot-mark pool size in InitFootMakrPool. InitDefenceModeNPC overrides it: Patrol
    /// for leader mob types and Gaze for all others.
    /// </summary>
    public enum NPCAwakePattern
    {
        Patrol,
        Vigilance,
        Gaze
    }

    /// <summary>
    /// Used here only as _startState, which SetStartState applies once. Only Wakening, Awake, Chase
    /// and Die do anything there, and Sleep also switches line of sight off in InitNPC.
    /// </summary>
    public enum NPCState
    {
        Sleep,
        Wakening,
        Awake,
        Think,
        Find,
        Chase,
        Attack,
        Spell,
        Damage,
        Die,
        Dead
    }

    /// <summary>
    /// Stone keeps the NavMeshAgent enabled, freezes the body and makes it catch arrows. Explosion
    /// plays the tPreExplosion trigger and rules out rebirth.
    /// </summary>
    public enum NPCDeadEffect
    {
        None,
        Stone,
        Explosion
    }

    public enum NPCTargetIdx
    {
        Start,
        End,
        Max
    }

    public enum NPCDeadCause
    {
        Arrow,
        Explosion
    }

    public enum SpellTargetType
    {
        NPC,
        PC,
        Land
    }

    /// <summary>
    /// A ragdoll switch scheduled by SetRagdollLater. UpdateAfterDeadRagdoll applies it once
    /// waitTime, counted down with in-game delta time, drops to zero or below.
    /// </summary>
    private struct RagdollSettingInfo
    {
        public float waitTime;
        public bool isEnable;
        public Vector3 forceV3;
    }

    /// <summary>
    /// Agent values without the game-speed factor; the live NavMeshAgent holds these multiplied by
    /// InGameMgr.GetGameSpeed().
    /// </summary>
    public struct NVAgentInfo
    {
        public float speed;
        public float acceleration;
        public float angularSpeed;
        public Vector3 velocity;
    }

    /// <summary>
    /// A targetID of -1 means no resurrection target. NowResurrectionSpell, CancelResurrection and
    /// CastResurrection all test or reset it this way.
    /// </summary>
    public struct SpellTargetInfo
    {
        public Vector3 position;

        public SpellTargetType targetType;

        public int targetID;
    }

    /// <summary>
    /// Waypoints that a defence-mode mob walks through, filled by InitDefenceModeNPC.
    /// </summary>
    public struct ChaseTargetInfo
    {
        public int targetCount;

        public int currentTargetIdx;

        public Vector3[] targetPositions;

        /// <summary>
        /// Rewinds to the first target and copies the given positions into a buffer that is
        /// allocated once with two slots and then reused. A null array sets targetCount to 0 but
        /// leaves the earlier positions in the buffer.
        /// </summary>
        public void Reset(Vector3[] targetArr)
        {
            currentTargetIdx = 0;
            if (targetPositions == null)
            {
                targetPositions = new Vector3[2];
            }
            if (targetArr == null)
            {
                targetCount = 0;
            }
            else
            {
                targetCount = targetArr.Length;
                for (int i = 0; i < targetCount; i++)
                {
                    targetPositions[i] = targetArr[i];
                }
            }
        }
    }

    /// <summary>
    /// Static, so changing it affects every NPC. It is the after-death wait in defence mode for
    /// kills that carry a dead ID, and one second less of it becomes the ground-blood lifetime when
    /// InitForeverBloodEffect(false) runs.
    /// </summary>
    [HideInInspector]
    public static float _afterDeadDownTime = 6f;

    /// <summary>
    /// Set by Pause and cleared by Resume. While it is set, Update skips the action controller and
    /// NVAgentResume leaves the agent stopped.
    /// </summary>
    private bool _bNowPause;

    public NPCLookType _npcLookType;

    private DefenceMgr.DefenceMobType _defenceModeType;

    public GameObject _lookTypeEffect;

    /// <summary>
    /// Filled in Awake only for Leader NPCs, and read by SetLookTypeEffectScale.
    /// </summary>
    private Transform[] _looktypeEffectTR;

    public NPCType _npcType;

    public NPCSense _npcSense;

    public NPCResponse _npcResponse;

    public NPCDeadEffect _npcDeadEffect;

    public NPCState _startState;

    /// <summary>
    /// Makes SetStartState act once per initialisation. InitNPC and InitDefenceModeNPC clear it, so
    /// the start state is applied again on the next Update.
    /// </summary>
    private bool _startStateSet;

    public NPCAwakePattern _eAwakePattern;

    public bool _chaseWife;

    public float _chaseSpeed;

    public float _sleepTime;

    public bool _viewSight;

    /// <summary>
    /// Slot 0 is the start point and slot 1 the end point, followed by one slot per entry of
    /// _exPositionArr; Awake sizes it.
    /// </summary>
    [HideInInspector]
    public stTargetPointInfo[] _arrTargetPointInfo;

    public GameObject _startPointObject;

    public GameObject _endPointObject;

    public bool _loopMoving;

    public GameObject[] _exPositionArr;

    public GameObject _footMarkObject;

    public GameObject _leftFoot;

    public GameObject _rightFoot;

    /// <summary>
    /// Ring buffer of foot-mark instances that GetFootMarkObject cycles through.
    /// </summary>
    private GameObject[] _footMarkPool;

    /// <summary>
    /// Starts at -1 so that the first GetFootMarkObject call wraps to slot 0.
    /// </summary>
    private int _currentFootMarkPoolIndex;

    private int _npcID;

    /// <summary>
    /// -1 means no dead ID has been recorded. SetDeadID writes only while it is -1, so the first
    /// credited kill stands.
    /// </summary>
    private int _deadID;

    /// <summary>
    /// Animator speed before the game-speed factor. It survives Pause, and Resume multiplies it by
    /// the game speed again.
    /// </summary>
    private float _beforeAniSpeed;

    [HideInInspector]
    public NPCActionCtrl _actionCtrl;

    [HideInInspector]
    public bool _isDead;

    private float _deadTime;

    /// <summary>
    /// True while this dead body is reserved for or undergoing rebirth. It halts the after-death
    /// timer and changes what happens when sinking ends in Update.
    /// </summary>
    private bool _nowRebirth;

    private Vector3 _rebirthPosition;

    private RagdollSettingInfo _afterDeadRagdollInfo;

    [HideInInspector]
    public Animator _animator;

    [HideInInspector]
    public Transform _npcTr;

    [HideInInspector]
    public NavMeshAgent _nvAgent;

    /// <summary>
    /// A gameplay-level stop requested through NVAgentStop. Resume restarts the agent only when
    /// this is clear, so unpausing does not override it.
    /// </summary>
    private bool _bNVAgentStop;

    private NVAgentInfo _nvAgentPureInfo;

    public GameObject[] _spellEffectObjects;

    public GameObject _underShadow;

    public GameObject _stoneAreaObject;

    public Rigidbody[] _rbody;

    public GameObject _headModel;

    private Rigidbody _headRbody;

    /// <summary>
    /// Head rigidbody mass, drag and angularDrag packed into x, y and z; InitRbody restores the
    /// head from it.
    /// </summary>
    private Vector3 _firstHeadRbodyInfo;

    /// <summary>
    /// The arrow parented to the head by ArrowHold. ResetNPCDeadEffect destroys it.
    /// </summary>
    private GameObject _headArrow;

    /// <summary>
    /// The blood decal's scale captured when sinking starts, so Update shrinks the decal from that
    /// size to zero.
    /// </summary>
    private float _afterDeadBloodDecalScale;

    /// <summary>
    /// Seconds left of the hit stop set by SetDamagePause. While it is above zero, the action
    /// controller is not updated.
    /// </summary>
    private float _damagePause;

    /// <summary>
    /// Limits each death to one blood decal, created on the first ground collision.
    /// </summary>
    private bool _bBloodDecalCreated;

    public GameObject _bloodEffect;

    private ParticleSystem _bloodEffectPS;

    public GameObject _bloodDecal;

    public GameObject _bloodEffectDirection;

    private ParticleSystem _bloodEffectDirectionPS;

    public GameObject _bloodEffectDirectionGround;

    private ParticleSystem _bloodEffectDirectionGroundPS;

    public GameObject _weakHeadBloodEffectGround;

    private ParticleSystem _weakHeadBloodEffectGoundPS;

    public GameObject _blackBlood;

    private ParticleSystem _blackBloodPS;

    /// <summary>
    /// Local position of the black blood under the head, restored after the effect has been
    /// detached into the world.
    /// </summary>
    private Vector3 _blackBloodFirstPosition;

    /// <summary>
    /// Interpolates the body's world y from its current height down to the sink target over the
    /// effect time.
    /// </summary>
    private MyUtil.ChangeValueWithTimeRatioInfo _afterDeadDown;

    /// <summary>
    /// Interpolates the uniform scale from 0.2 to 1 after a rebirth.
    /// </summary>
    private MyUtil.ChangeValueWithTimeRatioInfo _rebirthComplete;

    private float _afterDeadTimer;

    /// <summary>
    /// Disabled on death and enabled again on rebirth or on defence re-initialisation.
    /// </summary>
    private GameObject _underCollider;

    /// <summary>
    /// Radius drawn as a gizmo for Explosion NPCs and returned by GetExplosionRange.
    /// </summary>
    private const float _explosionRange = 3f;

    private LineOfSight _lineOfSight;

    private NoticeNPCDie _NoticeNPCDie;

    public GameObject _npcModel;

    private HornCtrl _hornCtrl;

    /// <summary>
    /// True from CastResurrection(true) until CastResurrection(false).
    /// </summary>
    private bool _nowCasting;

    private SpellTargetInfo _spellTargetInfo;

    public ChaseTargetInfo _defenceChaseTargetInfo;

    /// <summary>
    /// Defaults for a new component. Unity overwrites the public serialized fields with the values
    /// stored for the object when it is loaded.
    /// </summary>
    public NPCCtrl()
    {
        _chaseSpeed = 2f;
        _sleepTime = 2f;
        _viewSight = true;
        _deadID = -1;
        _beforeAniSpeed = 1f;
        _afterDeadBloodDecalScale = 1f;
    }

    /// <summary>
    /// Runs before Start, so the waypoint array, the cached components and the base physics values
    /// are ready by the time InitNPC reads them.
    /// </summary>
    private void Awake()
    {
        // With no extra positions, only the start and end slots exist.
        if (_exPositionArr == null)
        {
            _arrTargetPointInfo = new stTargetPointInfo[2];
        }
        else
        {
            _arrTargetPointInfo = new stTargetPointInfo[2 + _exPositionArr.Length];
        }
        _npcTr = gameObject.GetComponent<Transform>();
        _animator = gameObject.GetComponent<Animator>();
        _nvAgent = gameObject.GetComponent<NavMeshAgent>();
        // These are recorded as the unscaled base values; every later write to the agent
        // multiplies them by the game speed.
        _nvAgentPureInfo.speed = _nvAgent.speed;
        _nvAgentPureInfo.angularSpeed = _nvAgent.angularSpeed;
        _nvAgentPureInfo.velocity = _nvAgent.velocity;
        _nvAgentPureInfo.acceleration = _nvAgent.acceleration;
        _rbody = GetComponentsInChildren<Rigidbody>();
        _headRbody = _headModel.GetComponent<Rigidbody>();
        _firstHeadRbodyInfo = new Vector3(_headRbody.mass, _headRbody.drag, _headRbody.angularDrag);
        _lineOfSight = GetComponentInChildren<LineOfSight>();
        _bloodEffectPS = _bloodEffect.GetComponentInChildren<ParticleSystem>();
        _bloodEffectDirectionPS = _bloodEffectDirection.GetComponent<ParticleSystem>();
        _blackBloodPS = _blackBlood.GetComponent<ParticleSystem>();
        _blackBloodFirstPosition = _blackBlood.transform.localPosition;
        // Big NPCs get their HornCtrl from the look-type effect. Leader NPCs cache every Transform
        // under it, including its own root, for SetLookTypeEffectScale.
        switch (_npcLookType)
        {
        case NPCLookType.Big:
            _hornCtrl = _lookTypeEffect.GetComponent<HornCtrl>();
            break;
        case NPCLookType.Leader:
            if (_lookTypeEffect != null)
            {
                _looktypeEffectTR = _lookTypeEffect.GetComponentsInChildren<Transform>();
            }
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// The pool goes first because its size depends on _startState and _eAwakePattern, while
    /// InitNPC may move the NPC to its start point.
    /// </summary>
    private void Start()
    {
        InitFootMakrPool();
        InitNPC();
    }

    public void SetUnderCollider(GameObject obj)
    {
        _underCollider = obj;
    }

    /// <summary>
    /// Resets per-life state for a scene-placed NPC, sets up line of sight, turns the ragdoll off,
    /// rebuilds the waypoints and action controller in InitAIInfo, and in story mode registers for
    /// game-speed changes.
    /// </summary>
    public void InitNPC()
    {
        _deadID = -1;
        _nowRebirth = false;
        _nowCasting = false;
        _spellTargetInfo.targetID = -1;
        _nvAgent.enabled = true;
        _bNVAgentStop = false;
        // A sleeping NPC starts with its line-of-sight object inactive. An awake NPC that can see
        // starts Idle if it has the Sight bit and Suspicious otherwise; with _viewSight off the
        // object is inactive too.
        if (_startState == NPCState.Sleep)
        {
            SetActivLineOfSight(false);
        }
        else if (_viewSight)
        {
            if ((_npcSense & NPCSense.Sight) != 0)
            {
                _lineOfSight.SetStatus(LineOfSight.Status.Idle);
            }
            else
            {
                _lineOfSight.SetStatus(LineOfSight.Status.Suspicious);
            }
        }
        else
        {
            SetActivLineOfSight(false);
        }
        SetRagdoll(false);
        LoadAttributeTable();
        InitAIInfo();
        _damagePause = 0f;
        _startStateSet = false;
        _afterDeadDown._isChanging = false;
        _rebirthComplete._isChanging = false;
        // Only story mode registers ChangeGameSpeed here and makes the ground blood permanent;
        // defence mode registers in InitDefenceModeNPC, and DeleteMob unregisters.
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
        {
            InitForeverBloodEffect(true);
            InGameMgr.instance.AddNoticeChangeGameSpeed(ChangeGameSpeed);
        }
        InitRessurectionEffect();
    }

    /// <summary>
    /// Sizes the pool by mode and behaviour. For example, a 7.3 m patrol gives (int)(7.3 / 0.5) =
    /// 14, doubled to 28, while a 2 m patrol gives 8, which is raised to the minimum of 10.
    /// </summary>
    private void InitFootMakrPool()
    {
        int poolCount = 0;
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
        {
            if (_startState != NPCState.Sleep)
            {
                if (_eAwakePattern == NPCAwakePattern.Patrol)
                {
                    float patrolDistance = Vector3.Distance(_startPointObject.transform.position, _endPointObject.transform.position);
                    poolCount = (int)(patrolDistance / 0.5f) * 2;
                    if (poolCount < 10)
                    {
                        poolCount = 10;
                    }
                }
                else if (_eAwakePattern == NPCAwakePattern.Vigilance)
                {
                    poolCount = 4;
                }
                else if (_viewSight || _startState == NPCState.Chase)
                {
                    poolCount = 10;
                }
            }
            else if (_eAwakePattern == NPCAwakePattern.Patrol)
            {
                poolCount = 10;
            }
            else
            {
                poolCount = 4;
            }
        }
        else
        {
            poolCount = 10;
        }
        if (poolCount > 0)
        {
            _footMarkPool = new GameObject[poolCount];
            for (int i = 0; i < _footMarkPool.Length; i++)
            {
                // Marks are parented to the NPC's parent rather than to the NPC, so they stay put
                // in the world when it walks on.
                _footMarkPool[i] = UnityEngine.Object.Instantiate(_footMarkObject, base.transform.parent);
                _footMarkPool[i].SetActive(value: false);
            }
            _currentFootMarkPoolIndex = -1;
        }
        else
        {
            _footMarkPool = null;
        }
    }

    /// <summary>
    /// Advances round-robin. With 10 slots, the 11th call returns slot 0 again, so the oldest mark
    /// is moved to the new spot.
    /// </summary>
    private GameObject GetFootMarkObject()
    {
        _currentFootMarkPoolIndex = (_currentFootMarkPoolIndex + 1) % _footMarkPool.Length;
        return _footMarkPool[_currentFootMarkPoolIndex];
    }

    public float GetExplosionRange()
    {
        return _explosionRange;
    }

    public Vector3 GetHeadPosition()
    {
        return _headModel.transform.position;
    }

    public Vector3 GetPosition()
    {
        return _npcTr.position;
    }

    public void SetPosition(Vector3 position)
    {
        _npcTr.position = position;
    }

    public void SetPositionAndRotation(Vector3 position, Vector3 rotation)
    {
        _npcTr.position = position;
        _npcTr.rotation = Quaternion.Euler(rotation);
    }

    public void SetModelPositionY(float y)
    {
        if (_npcModel != null)
        {
            _npcModel.transform.localPosition = new Vector3(_npcModel.transform.localPosition.x, y, _npcModel.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Reads only the x scale, assuming a uniform scale; returns 1 when there is no model.
    /// </summary>
    public float GetModelScale()
    {
        if (_npcModel != null)
        {
            return _npcModel.transform.localScale.x;
        }
        return 1f;
    }

    public void SetModelScale(float s)
    {
        if (_npcModel != null)
        {
            _npcModel.transform.localScale = new Vector3(s, s, s);
        }
    }

    /// <summary>
    /// Scales width and depth only and keeps the current height scale.
    /// </summary>
    public void SetModelScaleXZ(float s)
    {
        if (_npcModel != null)
        {
            _npcModel.transform.localScale = new Vector3(s, _npcModel.transform.localScale.y, s);
        }
    }

    private void LoadAttributeTable()
    {
    }

    /// <summary>
    /// Copies each waypoint's TargetPointInfo into the table, turning the angle offsets into world
    /// yaw. For example, a point turned to yaw 90 with _angleStart -30 gets fAngleStart 60. It then
    /// teleports the NPC onto the start point's position and rotation.
    /// </summary>
    private void InitAIInfo()
    {
        if (_startPointObject != null)
        {
            TargetPointInfo startPointInfo = _startPointObject.GetComponent<TargetPointInfo>();
            _arrTargetPointInfo[0].vPoint = _startPointObject.transform.position;
            _arrTargetPointInfo[0].fSpeed = startPointInfo._speed;
            _arrTargetPointInfo[0].fRotationSpeed = startPointInfo._rotationSpeed;
            _arrTargetPointInfo[0].fAngleStart = _startPointObject.transform.eulerAngles.y + startPointInfo._angleStart;
            _arrTargetPointInfo[0].fAngleEnd = _startPointObject.transform.eulerAngles.y + startPointInfo._angleEnd;
            _arrTargetPointInfo[0].fStayTime = startPointInfo._stayTime;
            _npcTr.position = _startPointObject.transform.position;
            _npcTr.rotation = _startPointObject.transform.rotation;
            if (_endPointObject != null)
            {
                TargetPointInfo endPointInfo = _endPointObject.GetComponent<TargetPointInfo>();
                _arrTargetPointInfo[1].vPoint = _endPointObject.transform.position;
                _arrTargetPointInfo[1].fSpeed = endPointInfo._speed;
                _arrTargetPointInfo[1].fRotationSpeed = endPointInfo._rotationSpeed;
                _arrTargetPointInfo[1].fAngleStart = _endPointObject.transform.eulerAngles.y + endPointInfo._angleStart;
                _arrTargetPointInfo[1].fAngleEnd = _endPointObject.transform.eulerAngles.y + endPointInfo._angleEnd;
                _arrTargetPointInfo[1].fStayTime = endPointInfo._stayTime;
            }
            if (_exPositionArr != null)
            {
                for (int i = 0; i < _exPositionArr.Length; i++)
                {
                    TargetPointInfo exPointInfo = _exPositionArr[i].GetComponent<TargetPointInfo>();
                    _arrTargetPointInfo[2 + i].vPoint = _exPositionArr[i].transform.position;
                    _arrTargetPointInfo[2 + i].fSpeed = exPointInfo._speed;
                    _arrTargetPointInfo[2 + i].fRotationSpeed = exPointInfo._rotationSpeed;
                    _arrTargetPointInfo[2 + i].fAngleStart = _exPositionArr[i].transform.eulerAngles.y + exPointInfo._angleStart;
                    _arrTargetPointInfo[2 + i].fAngleEnd = _exPositionArr[i].transform.eulerAngles.y + exPointInfo._angleEnd;
                    _arrTargetPointInfo[2 + i].fStayTime = exPointInfo._stayTime;
                }
            }
        }
        else
        {
            _arrTargetPointInfo[0].vPoint = base.transform.position;
            _arrTargetPointInfo[0].fSpeed = 1f;
            _arrTargetPointInfo[0].fRotationSpeed = 1f;
            _arrTargetPointInfo[0].fAngleStart = 0f;
            _arrTargetPointInfo[0].fAngleEnd = 0f;
            _arrTargetPointInfo[0].fStayTime = 1f;
        }
        // A new action controller is built on every call, after the waypoint table is complete.
        _actionCtrl = new NPCActionCtrl(this);
    }

    public void SetDefenceModeType(DefenceMgr.DefenceMobType type)
    {
        _defenceModeType = type;
    }

    public DefenceMgr.DefenceMobType GetDefenceModeType()
    {
        return _defenceModeType;
    }

    /// <summary>
    /// Lazily caches the ground-blood particle systems. True turns off size-over-lifetime so the
    /// particles keep their start size. False sets the start lifetime to _afterDeadDownTime - 1,
    /// which is 5 s with the default of 6. The module structs write through to the particle system.
    /// </summary>
    public void InitForeverBloodEffect(bool isForever)
    {
        if (isForever)
        {
            if (_bloodEffectDirectionGroundPS == null)
            {
                _bloodEffectDirectionGroundPS = _bloodEffectDirectionGround.GetComponent<ParticleSystem>();
                _weakHeadBloodEffectGoundPS = _weakHeadBloodEffectGround.GetComponent<ParticleSystem>();
            }
            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = _bloodEffectDirectionGroundPS.sizeOverLifetime;
            sizeOverLifetime.enabled = false;
            if (_npcType == NPCType.WeakHead)
            {
                sizeOverLifetime = _weakHeadBloodEffectGoundPS.sizeOverLifetime;
                sizeOverLifetime.enabled = false;
            }
        }
        else
        {
            if (_bloodEffectDirectionGroundPS == null)
            {
                _bloodEffectDirectionGroundPS = _bloodEffectDirectionGround.GetComponent<ParticleSystem>();
                _weakHeadBloodEffectGoundPS = _weakHeadBloodEffectGround.GetComponent<ParticleSystem>();
            }
            ParticleSystem.MainModule main = _bloodEffectDirectionGroundPS.main;
            main.startLifetimeMultiplier = _afterDeadDownTime - 1f;
            if (_npcType == NPCType.WeakHead)
            {
                main = _weakHeadBloodEffectGoundPS.main;
                main.startLifetimeMultiplier = _afterDeadDownTime - 1f;
            }
        }
    }

    public void SetAwakePattern(NPCAwakePattern pattern)
    {
        _eAwakePattern = pattern;
    }

    /// <summary>
    /// Recycles a pooled NPC for defence mode. It clears death, casting and pause state, turns the
    /// ragdoll off, picks the start state from the mob type, places the NPC at startPosition and
    /// faces it at the first chase target, or at the player when there are none.
    /// </summary>
    public void InitDefenceModeNPC(Vector3 startPosition, Vector3[] targetPositions, float speed)
    {
        InGameMgr.instance.AddNoticeChangeGameSpeed(ChangeGameSpeed);
        _animator.enabled = true;
        _spellTargetInfo.targetID = -1;
        _nowRebirth = false;
        _nowCasting = false;
        _isDead = false;
        _deadID = -1;
        _beforeAniSpeed = 1f;
        SetAnimationSpeed(1f);
        _bBloodDecalCreated = false;
        _headArrow = null;
        _nvAgent.enabled = true;
        _bNVAgentStop = false;
        SetRagdoll(false);
        _bNowPause = false;
        // Leader types start Awake and patrolling. Big regrows its horn and chases. Every other
        // type starts in Chase with the Gaze pattern.
        switch (_defenceModeType)
        {
        case DefenceMgr.DefenceMobType.LeaderRessurection:
        case DefenceMgr.DefenceMobType.LeaderAttack:
            _startState = NPCState.Awake;
            _eAwakePattern = NPCAwakePattern.Patrol;
            break;
        case DefenceMgr.DefenceMobType.Big:
            _hornCtrl.Resurrection();
            _startState = NPCState.Chase;
            _eAwakePattern = NPCAwakePattern.Gaze;
            break;
        default:
            _startState = NPCState.Chase;
            _eAwakePattern = NPCAwakePattern.Gaze;
            break;
        }
        _startStateSet = false;
        _viewSight = false;
        SetActivLineOfSight(false);
        _defenceChaseTargetInfo.Reset(targetPositions);
        base.transform.position = startPosition;
        if (_defenceChaseTargetInfo.targetCount != 0)
        {
            base.transform.LookAt(_defenceChaseTargetInfo.targetPositions[0]);
        }
        else
        {
            base.transform.LookAt(InGameMgr.instance.GetPlayerTransform());
        }
        // _actionCtrl is created in InitAIInfo; the null check covers a call made before that has
        // run.
        if (_actionCtrl != null)
        {
            _actionCtrl.ResetActionCtrl();
        }
        _chaseSpeed = speed;
        _afterDeadDown._isChanging = false;
        _rebirthComplete._isChanging = false;
        _nowCasting = false;
        _spellTargetInfo.targetID = -1;
        if (_underCollider != null)
        {
            _underCollider.SetActive(value: true);
        }
        InitRessurectionEffect();
    }

    public void StartChase()
    {
        _actionCtrl.StartChase();
    }

    /// <summary>
    /// Called from every Update but acts only once per initialisation. Die calls SetDie with no
    /// force and dead ID -1, which leaves _deadID at -1.
    /// </summary>
    private void SetStartState()
    {
        if (!_startStateSet)
        {
            switch (_startState)
            {
            case NPCState.Sleep:
                break;
            case NPCState.Wakening:
                _animator.SetTrigger("tWakening");
                break;
            case NPCState.Awake:
                _animator.SetTrigger("tAwake");
                break;
            case NPCState.Think:
                break;
            case NPCState.Find:
                break;
            case NPCState.Chase:
                _actionCtrl.StartChase();
                break;
            case NPCState.Attack:
                break;
            case NPCState.Spell:
                break;
            case NPCState.Damage:
                break;
            case NPCState.Die:
                SetDie(Vector3.zero, -1);
                break;
            case NPCState.Dead:
                break;
            }
            _startStateSet = true;
        }
    }

    public int GetTargetPositionCount()
    {
        return _arrTargetPointInfo.Length;
    }

    /// <summary>
    /// The first write wins. An explosion with ID 5 followed by an arrow with ID 7 keeps 5. A call
    /// with -1 while no ID is set still passes -1 to CheckNPCDeadID.
    /// </summary>
    public void SetDeadID(int deadID)
    {
        if (_deadID == -1)
        {
            _deadID = deadID;
            InGameMgr.instance.CheckNPCDeadID(deadID);
        }
    }

    public int GetDeadID()
    {
        return _deadID;
    }

    public void SetID(int npcID)
    {
        _npcID = npcID;
    }

    public int GetID()
    {
        return _npcID;
    }

    /// <summary>
    /// Each frame it applies the start state, updates the AI only while the NPC is alive and
    /// neither paused nor in a hit stop, runs the after-death work, counts down the hit stop,
    /// advances sinking or regrowth, and moves the shadow.
    /// </summary>
    private void Update()
    {
        SetStartState();
        if (!_isDead && _damagePause <= 0f && !_bNowPause)
        {
            _actionCtrl.Update();
        }
        if (_isDead)
        {
            UpdateAfterDeadRagdoll();
            UpdateAfterDeadBodyEffect();
        }
        // When the hit stop runs out, SetDamagePause(false) re-enables the animator and agent and
        // restarts the chase, unless the NPC has died meanwhile.
        if (_damagePause > 0f)
        {
            _damagePause -= InGameMgr.instance.GetInGameDeltaTime();
            if (_damagePause <= 0f)
            {
                _damagePause = 0f;
                SetDamagePause(active: false);
            }
        }
        if (_afterDeadDown._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _afterDeadDown, InGameMgr.instance.GetInGameDeltaTime());
            // The decal shrinks linearly with the sink progress. For example, a decal captured at
            // scale 1.6 is 0.8 halfway through and 0 at the end.
            float downRatio = _afterDeadDown._currentTime / _afterDeadDown._targetTime;
            _bloodDecal.transform.localScale = Vector3.one * _afterDeadBloodDecalScale * (1f - downRatio);
            base.transform.position = new Vector3(base.transform.position.x, _afterDeadDown._currentV, base.transform.position.z);
            // Once the interpolation has finished, a body being reborn is revived at its rebirth
            // spot; any other body is removed through DeleteMob.
            if (!_afterDeadDown._isChanging)
            {
                if (_nowRebirth)
                {
                    EndRebirthBeforeEffect();
                }
                else
                {
                    DeleteMob();
                }
            }
        }
        else if (_rebirthComplete._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _rebirthComplete, InGameMgr.instance.GetInGameDeltaTime());
            base.transform.localScale = Vector3.one * _rebirthComplete._currentV;
            if (!_rebirthComplete._isChanging)
            {
                _actionCtrl.StartChase();
            }
        }
        UpdateUnderShadowPosition();
    }

    /// <summary>
    /// Takes the midpoint of the feet, then the midpoint between the head and that point, and
    /// flattens y to 0. With the head at (0,1,2) and the feet centred at (0,0,0), the result is
    /// (0,0,1).
    /// </summary>
    public Vector3 GetDeadBodyCenter()
    {
        Vector3 footCenter = _leftFoot.transform.position - (_leftFoot.transform.position - _rightFoot.transform.position) * 0.5f;
        Vector3 result = _headModel.transform.position - (_headModel.transform.position - footCenter) * 0.5f;
        result.y = 0f;
        return result;
    }

    public void AddNoticeNPCDie(NoticeNPCDie func)
    {
        _NoticeNPCDie += func;
    }

    public void RemoveNoticeNPCDie(NoticeNPCDie func)
    {
        _NoticeNPCDie -= func;
    }

    public NVAgentInfo GetNVAgentPureInfo()
    {
        return _nvAgentPureInfo;
    }

    /// <summary>
    /// Stores the unscaled value and applies the scaled one. A speed of 3 at game speed 0.5 puts
    /// 1.5 on the agent, while GetNVAgentSpeed() returns 3 and GetNVAgentSpeed(true) returns 1.5.
    /// </summary>
    public void SetNVAgentSpeed(float speed)
    {
        _nvAgentPureInfo.speed = speed;
        _nvAgent.speed = speed * InGameMgr.instance.GetGameSpeed();
    }

    public float GetNVAgentSpeed(bool real = false)
    {
        if (real)
        {
            return _nvAgent.speed;
        }
        return _nvAgentPureInfo.speed;
    }

    public void SetNVAgentAngularSpeed(float speed)
    {
        _nvAgentPureInfo.angularSpeed = speed;
        _nvAgent.angularSpeed = speed * InGameMgr.instance.GetGameSpeed();
    }

    public float GetNVAgentAngularSpeed(bool real = false)
    {
        if (real)
        {
            return _nvAgent.angularSpeed;
        }
        return _nvAgentPureInfo.angularSpeed;
    }

    /// <summary>
    /// The velocity is stored unscaled, but ChangeGameSpeed does not reapply it.
    /// </summary>
    public void SetNVAgnetVelocity(Vector3 v)
    {
        _nvAgentPureInfo.velocity = v;
        _nvAgent.velocity = v * InGameMgr.instance.GetGameSpeed();
    }

    public void SetNVAgentAcceleration(float a)
    {
        _nvAgentPureInfo.acceleration = a;
        _nvAgent.acceleration = a * InGameMgr.instance.GetGameSpeed();
    }

    /// <summary>
    /// isStopped is written only while the agent is enabled, because Unity rejects that call on an
    /// inactive agent. The flag is recorded either way, so Resume will not restart the agent.
    /// </summary>
    public void NVAgentStop()
    {
        if (_nvAgent.enabled)
        {
            _nvAgent.isStopped = true;
        }
        _bNVAgentStop = true;
    }

    /// <summary>
    /// Clears the stop flag even while paused, so a later Resume restarts the agent.
    /// </summary>
    public void NVAgentResume()
    {
        _bNVAgentStop = false;
        if (!_bNowPause)
        {
            _nvAgent.isStopped = false;
        }
        else
        {
            Debug.Log("now Pause");
        }
    }

    /// <summary>
    /// While paused it only stores the speed, and Resume applies it with the game-speed factor.
    /// </summary>
    public void SetAnimationSpeed(float speed)
    {
        if (_bNowPause)
        {
            _beforeAniSpeed = speed;
            return;
        }
        _beforeAniSpeed = speed;
        _animator.speed = speed * InGameMgr.instance.GetGameSpeed();
    }

    /// <summary>
    /// Rebuilds the live animator and agent values from the unscaled copies each time the game
    /// speed changes.
    /// </summary>
    public void ChangeGameSpeed(float speed)
    {
        _animator.speed = _beforeAniSpeed * speed;
        _nvAgent.acceleration = _nvAgentPureInfo.acceleration * speed;
        _nvAgent.speed = _nvAgentPureInfo.speed * speed;
        _nvAgent.angularSpeed = _nvAgentPureInfo.angularSpeed * speed;
    }

    /// <summary>
    /// A 0.2 s hit stop: the animator is frozen and the agent stopped. Ending it resumes movement
    /// and restarts the chase only for a living NPC.
    /// </summary>
    public void SetDamagePause(bool active)
    {
        if (active)
        {
            _damagePause = 0.2f;
            _animator.enabled = false;
            NVAgentStop();
        }
        else if (!_isDead)
        {
            _damagePause = 0f;
            _animator.enabled = true;
            NVAgentResume();
            StartChase();
        }
    }

    public bool IsPause()
    {
        return _bNowPause;
    }

    /// <summary>
    /// Backs the game speed out of the current animator speed. For example, 1.5 at game speed 1.5
    /// stores 1. The zero check keeps a second Pause from overwriting the stored speed with 0.
    /// </summary>
    public void Pause()
    {
        _bNowPause = true;
        if (!_isDead)
        {
            _nvAgent.isStopped = true;
        }
        if (_animator.speed != 0f)
        {
            _beforeAniSpeed = _animator.speed / InGameMgr.instance.GetGameSpeed();
        }
        _animator.speed = 0f;
    }

    /// <summary>
    /// Restarts the agent only if no gameplay stop is pending.
    /// </summary>
    public void Resume()
    {
        _bNowPause = false;
        if (!_bNVAgentStop)
        {
            _nvAgent.isStopped = false;
        }
        _animator.speed = _beforeAniSpeed * InGameMgr.instance.GetGameSpeed();
    }

    public void SetSpellTargetInfo(Vector3 position, SpellTargetType targetType, int targetID)
    {
        _spellTargetInfo.position = position;
        _spellTargetInfo.targetType = targetType;
        _spellTargetInfo.targetID = targetID;
    }

    public void SetSpellEffectPosition(int idx, Vector3 position)
    {
        _spellEffectObjects[idx].transform.position = position;
    }

    public void LeaderDeadEffectOn()
    {
        _spellEffectObjects[3].SetActive(value: true);
    }

    public bool NowCasting()
    {
        return _nowCasting;
    }

    /// <summary>
    /// If this NPC is casting or holds a target, it tells the target to cancel its rebirth and ends
    /// the cast. Both death paths call it, so a caster killed mid-spell stops reviving.
    /// </summary>
    public void CancelResurrection()
    {
        if (_nowCasting || _spellTargetInfo.targetID != -1)
        {
            NPCCtrl targetNpc = InGameMgr.instance.GetNPCCtrl(_spellTargetInfo.targetID);
            targetNpc.CancelRebirth();
            CastResurrection(active: false, 0f);
        }
    }

    /// <summary>
    /// Needs a target set by SetSpellTargetInfo. Activation shows spell slot 0, stores the spawned
    /// resurrection effect in slot 2 and starts the target's rebirth over castTime. Deactivation
    /// hides slot 0, ends and clears slot 2, and clears the target.
    /// </summary>
    public void CastResurrection(bool active, float castTime)
    {
        if (active)
        {
            _nowCasting = true;
            SetActiveSpellEffect(active);
            NPCCtrl targetNpc = InGameMgr.instance.GetNPCCtrl(_spellTargetInfo.targetID);
            _spellEffectObjects[2] = InGameMgr.instance.CreateResurrection(targetNpc.GetDeadBodyCenter());
            targetNpc.StartRebirth(targetNpc.GetDeadBodyCenter(), castTime);
            SoundMgr.Instance.PlayFX(11016, 1f);
            return;
        }
        SetActiveSpellEffect(active);
        if (_spellEffectObjects[2] != null)
        {
            InGameMgr.instance.EndResurrection(_spellEffectObjects[2]);
            _spellEffectObjects[2] = null;
        }
        _nowCasting = false;
        _spellTargetInfo.targetID = -1;
        Debug.Log("CastResurrection False ---" + _npcID);
    }

    /// <summary>
    /// Only for leaders: hides the leader death effect in slot 3, and hides slot 1 unless this
    /// leader has the Resurrection response.
    /// </summary>
    private void InitRessurectionEffect()
    {
        if (_npcLookType != NPCLookType.Leader)
        {
            return;
        }
        _spellEffectObjects[3].SetActive(value: false);
        if (_npcResponse != NPCResponse.Resurrection)
        {
            _spellEffectObjects[1].SetActive(value: false);
        }
    }

    /// <summary>
    /// Bounds-checks idx against the array before toggling.
    /// </summary>
    public void SetActiveSpellEffect(bool active, int idx = 0)
    {
        if (_spellEffectObjects != null && _spellEffectObjects.Length > idx)
        {
            _spellEffectObjects[idx].SetActive(active);
        }
    }

    public void SetActiveLookTypeEffect(bool active)
    {
        if (_lookTypeEffect != null)
        {
            _lookTypeEffect.SetActive(active);
        }
    }

    /// <summary>
    /// Scales the transforms cached in Awake, which happens only for Leader NPCs.
    /// </summary>
    public void SetLookTypeEffectScale(float scale)
    {
        if (_lookTypeEffect == null)
        {
            return;
        }
        Vector3 scaleVector = new Vector3(scale, scale, scale);
        for (int i = 0; i < _looktypeEffectTR.Length; i++)
        {
            _looktypeEffectTR[i].localScale = scaleVector;
        }
    }

    /// <summary>
    /// Restores the look-type visuals on rebirth: Big regrows its horn, and Leader and Sense show
    /// their effect object again.
    /// </summary>
    private void LookTypeEffectOn()
    {
        switch (_npcLookType)
        {
        case NPCLookType.Normal:
            break;
        case NPCLookType.Small:
            break;
        case NPCLookType.Big:
            _hornCtrl.Resurrection();
            break;
        case NPCLookType.Leader:
            SetActiveLookTypeEffect(active: true);
            break;
        case NPCLookType.Sense:
            SetActiveLookTypeEffect(active: true);
            break;
        case NPCLookType.Stone:
            break;
        }
    }

    public void LookTypeEffectDie()
    {
        switch (_npcLookType)
        {
        case NPCLookType.Normal:
            break;
        case NPCLookType.Small:
            break;
        case NPCLookType.Big:
            break;
        case NPCLookType.Leader:
            SetActiveLookTypeEffect(active: false);
            break;
        case NPCLookType.Sense:
            SetActiveLookTypeEffect(active: false);
            break;
        case NPCLookType.Stone:
            break;
        }
    }

    /// <summary>
    /// True only for a living resurrection caster with no current target that is neither
    /// teleporting nor casting, and never before the action controller exists.
    /// </summary>
    public bool PossibleResurrectionSpell()
    {
        if (_actionCtrl == null)
        {
            return false;
        }
        if (!_isDead && _npcResponse == NPCResponse.Resurrection && !NowResurrectionSpell() && !_actionCtrl._nowTeleporting && !_nowCasting)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A body can be revived only if it is dead, not already reserved, not an Explosion type, not a
    /// Leader and not already sinking.
    /// </summary>
    public bool PossibleRebirth()
    {
        if (_isDead && !_nowRebirth && _npcDeadEffect != NPCDeadEffect.Explosion && _npcLookType != NPCLookType.Leader && !_afterDeadDown._isChanging)
        {
            return true;
        }
        return false;
    }

    public bool NowResurrectionSpell()
    {
        if (_spellTargetInfo.targetID != -1)
        {
            return true;
        }
        return false;
    }

    public bool NowRebirth()
    {
        return _nowRebirth;
    }

    /// <summary>
    /// Setting the flag makes PossibleRebirth return false for this body.
    /// </summary>
    public void SetRebirthTargetFlag()
    {
        _nowRebirth = true;
    }

    /// <summary>
    /// Sinks the body over half the cast time and prepares a regrowth from 0.2 to 1 over a fifth of
    /// it, left idle until EndRebirthBeforeEffect. With castTime 4, it sinks over 2 s and regrows
    /// over 0.8 s.
    /// </summary>
    public void StartRebirth(Vector3 position, float effectTime)
    {
        _rebirthPosition = position;
        SetAfterDeadDownEffect(effectTime * 0.5f);
        MyUtil.InitValueWithTimeRatio(ref _rebirthComplete, 0.2f, 1f, effectTime * 0.2f);
        _rebirthComplete._isChanging = false;
        _nowRebirth = true;
    }

    /// <summary>
    /// Only clears the flags. Sinking that has already started keeps running, and when it ends
    /// Update takes the DeleteMob branch.
    /// </summary>
    public void CancelRebirth()
    {
        if (_nowRebirth)
        {
            _nowRebirth = false;
            _rebirthComplete._isChanging = false;
        }
    }

    /// <summary>
    /// Runs when sinking finishes on a reserved body. It moves the NPC to the stored body centre,
    /// marks it alive, restores its collider, sight, animator, agent and head physics, clears the
    /// blood and arrow, and starts the regrowth at 0.2 scale.
    /// </summary>
    public void EndRebirthBeforeEffect()
    {
        _nowRebirth = false;
        base.transform.position = _rebirthPosition;
        _isDead = false;
        _deadID = -1;
        if (_underCollider != null)
        {
            _underCollider.SetActive(value: true);
        }
        if (_viewSight)
        {
            SetActivLineOfSight(true);
        }
        _animator.enabled = true;
        _nvAgent.enabled = true;
        NVAgentResume();
        InitRbody();
        ResetNPCDeadEffect();
        LookTypeEffectOn();
        base.transform.localScale = Vector3.one * 0.2f;
        _rebirthComplete._isChanging = true;
    }

    /// <summary>
    /// An NPC that is already dead only gets pushed by the blast, and only if it is not Stone.
    /// Otherwise it dies with the side effects of SetDie, but forces apply at once instead of after
    /// a delay.
    /// </summary>
    public void SetDieExplosion(float force, Vector3 center, float range, int deadID)
    {
        if (_isDead)
        {
            if (_npcDeadEffect != NPCDeadEffect.Stone)
            {
                foreach (Rigidbody rigidbody in _rbody)
                {
                    rigidbody.AddExplosionForce(force, center, range);
                }
            }
            return;
        }
        _isDead = true;
        InGameMgr.instance.AlertNpcDead(_npcID);
        CancelResurrection();
        SetDeadID(deadID);
        // A credited explosion kill scores as a hit count of 2.
        if (deadID != -1)
        {
            SetDefenceModeScore(2, _headModel.transform.position, (int)_defenceModeType);
        }
        if (_underCollider != null)
        {
            _underCollider.SetActive(value: false);
        }
        SetActivLineOfSight(false);
        SetAlertLineOfSight(false);
        NVAgentStop();
        // A Stone body keeps a stopped but enabled agent; every other body has its agent disabled.
        if (_npcDeadEffect != NPCDeadEffect.Stone)
        {
            _nvAgent.enabled = false;
        }
        if (_NoticeNPCDie != null)
        {
            _NoticeNPCDie(_npcID);
        }
        // Leaders keep their animator and play tHit instead of going ragdoll.
        if (_npcLookType == NPCLookType.Leader)
        {
            _animator.SetTrigger("tHit");
        }
        else
        {
            _animator.enabled = false;
            if (_npcDeadEffect == NPCDeadEffect.Explosion)
            {
                _animator.enabled = true;
                SetRagdoll(false);
                _stoneAreaObject.SetActive(value: true);
                foreach (Rigidbody rigidbody in _rbody)
                {
                    rigidbody.AddForce(Vector3.zero);
                }
                _animator.SetTrigger("tPreExplosion");
            }
            else if (_npcDeadEffect != NPCDeadEffect.Stone)
            {
                SetRagdoll(true);
                foreach (Rigidbody rigidbody in _rbody)
                {
                    rigidbody.AddExplosionForce(force, center, range);
                }
            }
            else
            {
                SetRagdoll(false);
                _stoneAreaObject.SetActive(value: true);
                foreach (Rigidbody rigidbody in _rbody)
                {
                    rigidbody.AddForce(Vector3.zero);
                }
                SoundMgr.Instance.PlayFX(11004, 1f);
            }
            LookTypeEffectDie();
        }
        AfterDeadBodyEffect();
        MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_Distance, (int)Math.Ceiling(Vector3.Distance(base.transform.position, InGameMgr.instance.GetPlayerTransform().position)));
    }

    /// <summary>
    /// Does not test _isDead, because ReciveEventOnTriggerEnter sets it before calling. The ragdoll
    /// is scheduled rather than enabled at once, and UpdateAfterDeadRagdoll later applies it
    /// according to the dead effect.
    /// </summary>
    public void SetDie(Vector3 forceDirection, int deadID)
    {
        _isDead = true;
        InGameMgr.instance.AlertNpcDead(_npcID);
        CancelResurrection();
        SetDeadID(deadID);
        if (_underCollider != null)
        {
            _underCollider.SetActive(value: false);
        }
        SetActivLineOfSight(false);
        SetAlertLineOfSight(false);
        NVAgentStop();
        if (_npcDeadEffect != NPCDeadEffect.Stone)
        {
            _nvAgent.enabled = false;
        }
        if (_NoticeNPCDie != null)
        {
            _NoticeNPCDie(_npcID);
        }
        if (_npcLookType == NPCLookType.Leader)
        {
            _animator.SetTrigger("tHit");
        }
        else
        {
            _animator.enabled = false;
            // WeakHead bodies go limp after 0.1 s with zero force. Other bodies first launch the
            // head rigidbody along the arrow at 3000 times its direction (unless Stone), then the
            // body ragdolls with a 2000x push after 0.1 s for Big or 0.05 s otherwise.
            if (_npcType == NPCType.WeakHead)
            {
                SetRagdollLater(0.1f, isEnable: true, forceDirection * 0f);
            }
            else
            {
                if (_npcDeadEffect != NPCDeadEffect.Stone)
                {
                    _headRbody.isKinematic = false;
                    _headRbody.AddForce(forceDirection * 3000f);
                }
                if (_npcLookType == NPCLookType.Big)
                {
                    SetRagdollLater(0.1f, isEnable: true, forceDirection * 2000f);
                }
                else
                {
                    SetRagdollLater(0.05f, isEnable: true, forceDirection * 2000f);
                }
            }
            LookTypeEffectDie();
        }
        AfterDeadBodyEffect();
        MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_Distance, (int)Math.Ceiling(Vector3.Distance(base.transform.position, InGameMgr.instance.GetPlayerTransform().position)));
    }

    /// <summary>
    /// Sets how long a body lies before the next step: in defence mode 1 s if no dead ID was
    /// credited, otherwise _afterDeadDownTime (6 s by default); in other modes 5 s.
    /// </summary>
    private void AfterDeadBodyEffect()
    {
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
            if (_deadID == -1)
            {
                _afterDeadTimer = 1f;
            }
            else
            {
                _afterDeadTimer = _afterDeadDownTime;
            }
        }
        else
        {
            _afterDeadTimer = 5f;
        }
    }

    /// <summary>
    /// The countdown pauses while the body is reserved for rebirth. At zero, defence mode starts
    /// sinking, which ends in DeleteMob; other modes freeze the ragdoll and pause the ground blood
    /// so the corpse and pool stay in place.
    /// </summary>
    private void UpdateAfterDeadBodyEffect()
    {
        if (!(_afterDeadTimer > 0f) || _nowRebirth)
        {
            return;
        }
        _afterDeadTimer -= InGameMgr.instance.GetInGameDeltaTime();
        if (_afterDeadTimer <= 0f)
        {
            if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
            {
                SetAfterDeadDownEffect();
            }
            else
            {
                InitRbody();
                SetRagdoll(false);
                _bloodEffectDirectionGroundPS.Pause();
                _weakHeadBloodEffectGoundPS.Pause();
            }
        }
    }

    /// <summary>
    /// Stops the ragdoll and sinks the body to a fixed world height: -1, or -1.5 for Big and -2 for
    /// Stone. A Big body at y 0 with the default 1 s moves down 1.5 units in that second.
    /// </summary>
    public void SetAfterDeadDownEffect(float effectTime = 1f)
    {
        InitRbody();
        SetRagdoll(false);
        float targetV = -1f;
        switch (_npcLookType)
        {
        case NPCLookType.Big:
            targetV = -1.5f;
            break;
        case NPCLookType.Stone:
            targetV = -2f;
            break;
        default:
            break;
        }
        _afterDeadBloodDecalScale = _bloodDecal.transform.localScale.x;
        MyUtil.InitValueWithTimeRatio(ref _afterDeadDown, base.transform.position.y, targetV, effectTime);
    }

    /// <summary>
    /// Undoes death visuals for reuse. In defence mode the held arrow is first moved under the mob
    /// container, then destroyed. Blood objects are put back under the head, and the head scale,
    /// which a weak-head hit squashes, is restored to 1.
    /// </summary>
    public void ResetNPCDeadEffect()
    {
        if (_headArrow != null)
        {
            if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
            {
                _headArrow.transform.SetParent(DefenceMgr.instance._mobPosition.transform);
            }
            _headArrow.SetActive(value: false);
            UnityEngine.Object.Destroy(_headArrow);
            _headArrow = null;
        }
        _headModel.transform.localScale = Vector3.one;
        _bloodDecal.transform.SetParent(_headModel.transform);
        _bloodDecal.SetActive(value: false);
        _bloodEffect.transform.SetParent(_headModel.transform);
        _bloodEffect.SetActive(value: false);
        _bloodEffectDirectionPS.Clear();
        _bloodEffectDirection.SetActive(value: false);
        _blackBlood.transform.SetParent(_headModel.transform);
        _blackBlood.transform.localPosition = _blackBloodFirstPosition;
        _blackBlood.SetActive(value: false);
        _blackBloodPS.Clear();
        _bBloodDecalCreated = false;
    }

    /// <summary>
    /// Unregisters from game-speed notices; in defence mode it returns the object to DefenceMgr's
    /// pool before clearing its effects.
    /// </summary>
    public void DeleteMob()
    {
        InGameMgr.instance.DeleteNoticeChangeGameSpeed(ChangeGameSpeed);
        if (InGameMgr.instance.NowDefenceMode())
        {
            DefenceMgr.instance.PushMob(base.gameObject, _defenceModeType);
        }
        ResetNPCDeadEffect();
    }

    public bool IsSeePlayer()
    {
        return _lineOfSight.SeeByTag("Player");
    }

    public float GetSightDistance()
    {
        return _lineOfSight.GetMaxDistance();
    }

    private void UpdateLineOfSight()
    {
        if (_lineOfSight.SeeByTag("Player"))
        {
            _lineOfSight.SetStatus(LineOfSight.Status.Alerted);
        }
        else
        {
            _lineOfSight.SetStatus(LineOfSight.Status.Idle);
        }
    }

    /// <summary>
    /// A kinematic rigidbody ignores physics, so false freezes every body part and true lets them
    /// fall as a ragdoll.
    /// </summary>
    private void SetRagdoll(bool isEnable)
    {
        foreach (Rigidbody rigidbody in _rbody)
        {
            rigidbody.isKinematic = !isEnable;
        }
    }

    private void SetRagdollLater(float time, bool isEnable, Vector3 force)
    {
        _afterDeadRagdollInfo.waitTime = time;
        _afterDeadRagdollInfo.isEnable = isEnable;
        _afterDeadRagdollInfo.forceV3 = force;
    }

    /// <summary>
    /// When the delay expires, None applies the stored ragdoll setting and force to every
    /// rigidbody, Stone freezes the body with the stone area and a sound, and Explosion re-enables
    /// the animator and fires tPreExplosion. isEnable and the force are used only for None.
    /// </summary>
    private void UpdateAfterDeadRagdoll()
    {
        if (!(_afterDeadRagdollInfo.waitTime > 0f))
        {
            return;
        }
        _afterDeadRagdollInfo.waitTime -= InGameMgr.instance.GetInGameDeltaTime();
        if (_afterDeadRagdollInfo.waitTime <= 0f)
        {
            switch (_npcDeadEffect)
            {
            case NPCDeadEffect.None:
            {
                SetRagdoll(_afterDeadRagdollInfo.isEnable);
                foreach (Rigidbody rigidbody in _rbody)
                {
                    rigidbody.AddForce(_afterDeadRagdollInfo.forceV3);
                }
                break;
            }
            case NPCDeadEffect.Stone:
            {
                SetRagdoll(false);
                _stoneAreaObject.SetActive(value: true);
                foreach (Rigidbody rigidbody in _rbody)
                {
                    rigidbody.AddForce(Vector3.zero);
                }
                SoundMgr.Instance.PlayFX(11004, 1f);
                break;
            }
            case NPCDeadEffect.Explosion:
            {
                _animator.enabled = true;
                SetRagdoll(false);
                _stoneAreaObject.SetActive(value: true);
                foreach (Rigidbody rigidbody in _rbody)
                {
                    rigidbody.AddForce(Vector3.zero);
                }
                _animator.SetTrigger("tPreExplosion");
                break;
            }
            }
        }
    }

    private IEnumerator SetHeadRagdollLater(float time, bool isEnable)
    {
        yield return new WaitForSeconds(time);
        _headRbody.isKinematic = !isEnable;
    }

    /// <summary>
    /// Re-snapshots the head physics. CreateBloodDecal calls SetHeadRbodyHevy at most once per
    /// death, so InitRbody restores the values from before the +10.
    /// </summary>
    private void InitHeadRbodyOrigin()
    {
        _firstHeadRbodyInfo = new Vector3(_headRbody.mass, _headRbody.drag, _headRbody.angularDrag);
    }

    private IEnumerator SetHeadRbodyHevyLater(float time)
    {
        yield return new WaitForSeconds(time);
        InitHeadRbodyOrigin();
        _headRbody.mass += 10f;
        _headRbody.drag += 10f;
        _headRbody.angularDrag += 10f;
        _headRbody.freezeRotation = true;
    }

    /// <summary>
    /// Makes the severed head settle: mass 1 becomes 11, drag and angularDrag each gain 10, and
    /// rotation is frozen.
    /// </summary>
    private void SetHeadRbodyHevy()
    {
        InitHeadRbodyOrigin();
        _headRbody.mass += 10f;
        _headRbody.drag += 10f;
        _headRbody.angularDrag += 10f;
        _headRbody.freezeRotation = true;
    }

    /// <summary>
    /// Restores the head from the snapshot and zeroes the linear and angular velocity of every
    /// rigidbody.
    /// </summary>
    private void InitRbody()
    {
        _headRbody.mass = _firstHeadRbodyInfo.x;
        _headRbody.drag = _firstHeadRbodyInfo.y;
        _headRbody.angularDrag = _firstHeadRbodyInfo.z;
        _headRbody.freezeRotation = false;
        foreach (Rigidbody rigidbody in _rbody)
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Weak-head hits, from the WeakHead type or the caller's flag, detach a red or black burst
    /// into the world and squash the head to (0, 0.2, 0.2). Otherwise the blood-effect flag chooses
    /// between a directional spray and black blood aligned with the arrow.
    /// </summary>
    private void CreateBloodEffect(Vector3 pos, Quaternion rotation, bool holdArrow, bool weakHead = false)
    {
        if (_npcType == NPCType.WeakHead || weakHead)
        {
            if (DataMgr.Instance.GetBloodEffectFlag())
            {
                _bloodEffect.transform.localPosition = Vector3.zero;
                _bloodEffect.transform.localEulerAngles = Vector3.zero;
                _bloodEffect.transform.SetParent(base.transform.parent);
                _bloodEffectPS.Clear(withChildren: true);
                _bloodEffectPS.time = 0f;
                _bloodEffect.SetActive(value: true);
                _bloodEffectPS.Play();
                _headModel.transform.localScale = new Vector3(0f, 0.2f, 0.2f);
            }
            else
            {
                _blackBlood.transform.SetParent(base.transform.parent);
                _blackBloodPS.Clear(withChildren: true);
                _blackBloodPS.time = 0f;
                _blackBlood.SetActive(value: true);
                _blackBloodPS.Play();
                _headModel.transform.localScale = new Vector3(0f, 0.2f, 0.2f);
            }
            SoundMgr.Instance.PlayFX(11002);
        }
        else if (DataMgr.Instance.GetBloodEffectFlag())
        {
            if (holdArrow)
            {
                // A held arrow reverses the spray's yaw, so an arrow at yaw 30 sprays at 210.
                Vector3 eulerAngles = rotation.eulerAngles;
                eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y + 180f, eulerAngles.z);
                _bloodEffectDirection.transform.rotation = Quaternion.Euler(eulerAngles);
            }
            else
            {
                _bloodEffectDirection.transform.rotation = rotation;
            }
            _bloodEffectDirectionPS.time = 0f;
            _bloodEffectDirection.SetActive(value: true);
            _bloodEffectDirectionPS.Play();
        }
        else
        {
            _blackBlood.transform.rotation = rotation;
            _blackBlood.transform.SetParent(base.transform.parent);
            _blackBloodPS.Clear(withChildren: true);
            _blackBloodPS.time = 0f;
            _blackBlood.SetActive(value: true);
            _blackBloodPS.Play();
        }
    }

    /// <summary>
    /// Runs once per death on the first ground contact. The decal sits under the head, 0.1 above
    /// the NPC root, with a random spin about the vertical and a random scale from 1 to 2. The head
    /// is made heavy whether or not blood is shown.
    /// </summary>
    private void CreateBloodDecal()
    {
        if (!_bBloodDecalCreated)
        {
            _bBloodDecalCreated = true;
            SoundMgr.Instance.PlayFX(11001);
            if (DataMgr.Instance.GetBloodEffectFlag())
            {
                Vector3 pos = new Vector3(_headModel.transform.position.x, _npcTr.position.y + 0.1f, _headModel.transform.position.z);
                Quaternion rotation = Quaternion.Euler(90f, 0f, UnityEngine.Random.Range(0, 360));
                _bloodDecal.transform.SetParent(base.transform.parent);
                _bloodDecal.SetActive(value: true);
                float decalScale = UnityEngine.Random.Range(1f, 2f);
                _bloodDecal.transform.position = pos;
                _bloodDecal.transform.rotation = rotation;
                _bloodDecal.transform.localScale = Vector3.one * decalScale;
            }
            SetHeadRbodyHevy();
        }
    }

    public void SetActiveUnderShadow(bool active)
    {
        _underShadow.SetActive(active);
        if (active)
        {
            UpdateUnderShadowPosition();
        }
    }

    /// <summary>
    /// Keeps the shadow between the feet, 0.1 above the NPC root, while it is active.
    /// </summary>
    private void UpdateUnderShadowPosition()
    {
        if (_underShadow.activeSelf)
        {
            Vector3 footCenter = _leftFoot.transform.position - (_leftFoot.transform.position - _rightFoot.transform.position) * 0.5f;
            _underShadow.transform.position = new Vector3(footCenter.x, base.transform.position.y + 0.1f, footCenter.z);
        }
    }

    /// <summary>
    /// Takes the next pooled mark, places it under the given foot at a fixed world height of 0.05
    /// and shows it; Big NPCs also shake the camera.
    /// </summary>
    public void CreateFootMark(GameObject footObject)
    {
        Vector3 position = new Vector3(footObject.transform.position.x, 0.05f, footObject.transform.position.z);
        GameObject footMarkObject = GetFootMarkObject();
        footMarkObject.transform.position = position;
        footMarkObject.SetActive(value: true);
        if (_npcLookType == NPCLookType.Big)
        {
            InGameMgr.instance._cameraMgr.SetShake(0.05f, 2, 0.0025f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        }
    }

    public void CreatLeftFootMark()
    {
        CreateFootMark(_leftFoot);
    }

    public void CreatRightFootMark()
    {
        CreateFootMark(_rightFoot);
    }

    public bool GetAleartLineOfSight()
    {
        if (_lineOfSight.GetStatus() == LineOfSight.Status.Alerted)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Alerting also narrows the sight angle to 15. Clearing the alert sets Suspicious without
    /// restoring the angle.
    /// </summary>
    public void SetAlertLineOfSight(bool alert)
    {
        if (alert)
        {
            _lineOfSight.SetStatus(LineOfSight.Status.Alerted);
            _lineOfSight.SetMaxAngle(15);
        }
        else
        {
            _lineOfSight.SetStatus(LineOfSight.Status.Suspicious);
        }
    }

    public void SetActivLineOfSight(bool active)
    {
        _lineOfSight.gameObject.SetActive(active);
    }

    /// <summary>
    /// Freezes the arrow where it hit, recentres it on the head, parents it there and removes it
    /// from the live arrows without destroying it.
    /// </summary>
    private void ArrowHold(Collider coll, ArrowCtrl arrowCtrl)
    {
        arrowCtrl.HoldToCollisionPosition();
        arrowCtrl.ChangePostionToHeadCenter(_headModel.transform.position);
        coll.gameObject.transform.SetParent(_headModel.transform);
        _headArrow = coll.gameObject;
        InGameMgr.instance.DistroyLiveArrow(coll.gameObject, objectDestroy: false);
    }

    /// <summary>
    /// Weak-head hits get a shorter, weaker camera shake and a different sound.
    /// </summary>
    private void DamageEffect(bool isWeakHead = false)
    {
        if (isWeakHead)
        {
            InGameMgr.instance._cameraMgr.SetShake(0.08f, 4, 0.004f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            SoundMgr.Instance.PlayFX(10004);
        }
        else
        {
            InGameMgr.instance._cameraMgr.SetShake(0.2f, 8, 0.008f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            SoundMgr.Instance.PlayFX(10003);
        }
    }

    /// <summary>
    /// Only in defence mode: adds the mob's score times hitCount and shows a popup 1 up and 0.5
    /// forward. A mob score of 100 with hitCount 3 adds 300.
    /// </summary>
    private void SetDefenceModeScore(int hitCount, Vector3 position, int defenceMobType)
    {
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
            InGameMgr.instance.AddModeScore(DataMgr.Instance.GetDefenceMobScore(defenceMobType) * hitCount);
            DefenceMgr.instance.CreateScore(position + new Vector3(0f, 1f, 0.5f), DataMgr.Instance.GetDefenceMobScore(defenceMobType), hitCount);
        }
    }

    /// <summary>
    /// Both forward vectors become XZ-plane angles, GetVelocityFasterToTarget combines them, and
    /// any result above 50 counts as true.
    /// </summary>
    public bool GetArrowInBack(ArrowCtrl arrowCtrl)
    {
        float angle = MyUtil.Get2DAngleFromVectorXZ(arrowCtrl.GetForward());
        float headAngle = MyUtil.Get2DAngleFromVectorXZ(_headModel.transform.forward);
        angle = MyUtil.GetVelocityFasterToTarget(headAngle, angle);
        if (angle > 50f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reacts only to ARROW-tagged colliders whose arrow is not already held. A living NPC is
    /// marked dead before the look-type switch, counts the hit and scores with the arrow's running
    /// hit count, then dies with the arrow's ID as its dead ID.
    /// </summary>
    public void ReciveEventOnTriggerEnter(Collider coll)
    {
        if (!coll.gameObject.tag.Equals("ARROW"))
        {
            return;
        }
        ArrowCtrl arrowCtrl = coll.gameObject.GetComponent<ArrowCtrl>();
        if (arrowCtrl.IsHold())
        {
            return;
        }
        if (!_isDead)
        {
            _isDead = true;
            if (_npcDeadEffect == NPCDeadEffect.Explosion)
            {
                InGameMgr.instance.SetExplosionWaitTime();
            }
            arrowCtrl.AddHitCount();
            SetDefenceModeScore(arrowCtrl.GetHitCount(), _headModel.transform.position, (int)_defenceModeType);
            bool holdArrow = false;
            switch (_npcLookType)
            {
            case NPCLookType.Small:
                CreateBloodEffect(coll.transform.position, coll.transform.rotation, holdArrow: false, weakHead: true);
                DamageEffect(isWeakHead: true);
                SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                break;
            case NPCLookType.Big:
            {
                bool bodyHit = false;
                // A Big NPC takes a body hit when its horn was broken by a different arrow, or
                // when the arrow misses either the forward or the side horn line. Otherwise the
                // horn absorbs the hit: the NPC is marked alive again, the horn breaks, the arrow
                // bounces back and a hit stop follows.
                if ((_hornCtrl.GetState() == HornCtrl.HornState.Broken && _hornCtrl.GetBrokenArrowID() != arrowCtrl.GetID()) || !_hornCtrl.GetArrowInForwardHornLine(arrowCtrl) || !_hornCtrl.GetArrowInSideHornLine(arrowCtrl))
                {
                    bodyHit = true;
                }
                if (bodyHit)
                {
                    holdArrow = arrowCtrl.IsMaxWithAddPenetrateCount();
                    CreateBloodEffect(coll.transform.position, coll.transform.rotation, holdArrow);
                    if (holdArrow)
                    {
                        ArrowHold(coll, arrowCtrl);
                    }
                    DamageEffect();
                    _hornCtrl.Dead();
                    SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                }
                else
                {
                    _isDead = false;
                    _hornCtrl.BreakHorn(arrowCtrl.GetID());
                    arrowCtrl.Bounce(-7f);
                    SoundMgr.Instance.PlayFX(11012);
                    SetDamagePause(active: true);
                }
                break;
            }
            case NPCLookType.Leader:
                CreateBloodEffect(coll.transform.position, coll.transform.rotation, holdArrow: false, weakHead: true);
                DamageEffect(isWeakHead: true);
                SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                LeaderDeadEffectOn();
                break;
            case NPCLookType.Normal:
            case NPCLookType.Sense:
            case NPCLookType.Stone:
                // The arrow stays in the body when IsMaxWithAddPenetrateCount returns true, and
                // always for Stone bodies.
                holdArrow = arrowCtrl.IsMaxWithAddPenetrateCount() || _npcDeadEffect == NPCDeadEffect.Stone;
                CreateBloodEffect(coll.transform.position, coll.transform.rotation, holdArrow);
                if (holdArrow)
                {
                    ArrowHold(coll, arrowCtrl);
                }
                DamageEffect();
                SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                break;
            }
        }
        else if (_npcDeadEffect == NPCDeadEffect.Stone || _npcDeadEffect == NPCDeadEffect.Explosion)
        {
            ArrowHold(coll, arrowCtrl);
            DamageEffect();
            if (_npcDeadEffect == NPCDeadEffect.Stone)
            {
                SoundMgr.Instance.PlayFX(11004, 1f);
            }
        }
    }

    /// <summary>
    /// The first collision with a Surface-tagged object after death creates the blood decal.
    /// </summary>
    public void ReciveEventOnCollisionEnter(Collision coll)
    {
        if (_isDead && !_bBloodDecalCreated && coll.gameObject.tag.Equals("Surface"))
        {
            CreateBloodDecal();
        }
    }

    /// <summary>
    /// Editor view: a green line to the start point, a grey patrol route through the extra points
    /// that closes back to the start when _loopMoving is set, and a blue sphere showing the
    /// explosion range.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (_startPointObject != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(base.transform.position, _startPointObject.transform.position);
        }
        if (_eAwakePattern == NPCAwakePattern.Patrol && _endPointObject != null)
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawLine(_startPointObject.transform.position, _endPointObject.transform.position);
            if (_exPositionArr != null && _exPositionArr.Length > 0)
            {
                Gizmos.DrawLine(_endPointObject.transform.position, _exPositionArr[0].transform.position);
                for (int i = 1; i < _exPositionArr.Length; i++)
                {
                    Gizmos.DrawLine(_exPositionArr[i - 1].transform.position, _exPositionArr[i].transform.position);
                }
                if (_loopMoving)
                {
                    Gizmos.DrawLine(_exPositionArr[_exPositionArr.Length - 1].transform.position, _startPointObject.transform.position);
                }
            }
        }
        if (_npcDeadEffect == NPCDeadEffect.Explosion)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(base.transform.position, _explosionRange);
        }
    }
}
