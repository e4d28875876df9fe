/*
 * A state machine held in _state, advanced by Update using InGameMgr's in-game delta. _timer's
 * meaning depends on the state. It counts down for waking, finding, thinking, patrol stays,
 * attacks and casting, and counts up during teleport. Movement goes through the NPC's NavMesh
 * agent via MoveTo. Rotation is written directly to the transform by TurnToAngle, a step at a
 * time. Other code drives it from outside through AlertOtherNPCDead, StartChase and
 * SetResurrectionTarget.
 */
using UnityEngine;

// NPC 인공지능. NPCCtrl.InitAIInfo 에서 만들고 NPCCtrl.Update 에서 (살아 있고 멈춤이 아닐 때) 매 프레임 부른다.
// Sleep -> Wakening -> Awake(순찰/경계/주시) -> Find(플레이어 발견) -> Chase -> Attack
// 청각: 가까운 NPC 가 죽으면 반응(Stop/StopAndSee/Go)하는 동안 Think. 리더: 죽은 NPC 부활 주문 동안 Spell.
public class NPCActionCtrl
{
	private const float _findTime = 0.5f;			// 발견 후 추적 시작까지
	private const float _attackDistance = 1.2f;
	private const float _attackInterval = 1f;
	private const float _bigAttackForce = 1500f;	// 큰 NPC 는 플레이어를 날려 버린다
	private const float _hearingDistance = 10f;
	private const float _thinkTime = 3f;			// 소리에 반응한 뒤 머무는 시간
	private const float _spellDistance = 4f;		// 시체가 이보다 멀면 순간이동 후 주문
	private const float _teleportTime = 0.3f;		// 사라지는 시간 (나타나는 시간도 같다)
	private const float _castTime = 3f;
	private const float _turnSpeed = 360f;

	/// <summary>
	/// True while a leader shrinks out and grows back during teleport; UpdateSpell clears it when
	/// the teleport ends.
	/// </summary>
	public bool _nowTeleporting;

	private NPCCtrl _npc;
	private NPCCtrl.NPCState _state;
	/// <summary>
	/// The state to return to when the spell ends.
	/// </summary>
	private NPCCtrl.NPCState _stateBeforeSpell;
	private float _timer;
	private int _pointIdx;
	private int _pointDir;
	private bool _staying;
	private bool _sweepToEnd;
	private bool _heard;
	private bool _thinkGo;
	private bool _thinkLook;
	private Vector3 _thinkTarget;
	/// <summary>
	/// Next defence waypoint to reach. It is reset only in ResetActionCtrl, so each waypoint is
	/// passed once per reset.
	/// </summary>
	private int _chaseTargetIdx;
	private Vector3 _spellCenter;

	public NPCActionCtrl(NPCCtrl npc)
	{
		_npc = npc;
		ResetActionCtrl();
	}

	public void ResetActionCtrl()
	{
		_state = NPCCtrl.NPCState.Awake;
		// Only Sleep or Wakening start states are honoured; any other start state begins as Awake.
		// A Wakening start counts down _sleepTime before WakeUp.
		if (_npc._startState == NPCCtrl.NPCState.Sleep || _npc._startState == NPCCtrl.NPCState.Wakening)
		{
			_state = _npc._startState;
		}
		_timer = _npc._sleepTime;
		_pointIdx = 0;
		_pointDir = 1;
		_staying = false;
		_heard = false;
		_chaseTargetIdx = 0;
		_nowTeleporting = false;
	}

	public void Update()
	{
		float dt = InGameMgr.instance.GetInGameDeltaTime();
		// A zero delta, as when paused, freezes all behaviour.
		if (dt <= 0f)
		{
			return;
		}
		// Sleep has no case here, so a sleeping NPC only leaves that state through
		// AlertOtherNPCDead.
		switch (_state)
		{
		case NPCCtrl.NPCState.Wakening:
			_timer -= dt;
			if (_timer <= 0f)
			{
				WakeUp();
			}
			break;
		case NPCCtrl.NPCState.Awake:
			UpdatePattern(dt);
			LookForPlayer();
			break;
		case NPCCtrl.NPCState.Think:
			UpdateThink(dt);
			LookForPlayer();
			break;
		case NPCCtrl.NPCState.Find:
			TurnTo(InGameMgr.instance.GetPlayerTransform().position, _turnSpeed * dt);
			_timer -= dt;
			if (_timer <= 0f)
			{
				StartChase();
			}
			break;
		case NPCCtrl.NPCState.Chase:
			UpdateChase(dt);
			break;
		case NPCCtrl.NPCState.Attack:
			UpdateAttack(dt);
			break;
		case NPCCtrl.NPCState.Spell:
			UpdateSpell(dt);
			break;
		}
	}

	private void WakeUp()
	{
		_npc._animator.SetTrigger("tAwake");
		_npc.SetActivLineOfSight(_npc._viewSight);
		_state = NPCCtrl.NPCState.Awake;
		// A death heard while waking is answered as soon as the NPC is awake.
		if (_heard)
		{
			Respond();
		}
	}

	// 순찰: 지점마다 머물며 시작각~종료각을 둘러보고 다음 지점으로 (끝에서 _loopMoving 이면 처음으로, 아니면 되돌아감)
	private void UpdatePattern(float dt)
	{
		stTargetPointInfo point = _npc._arrTargetPointInfo[_pointIdx];
		switch (_npc._eAwakePattern)
		{
		case NPCCtrl.NPCAwakePattern.Patrol:
			if (!_staying)
			{
				MoveTo(point.vPoint, point.fSpeed, dt);
				// Arrival means within the agent's stopping distance plus 0.1.
				if (Arrived(point.vPoint, _npc._nvAgent.stoppingDistance + 0.1f))
				{
					_npc.NVAgentStop();
					_staying = true;
					_timer = point.fStayTime;
				}
				break;
			}
			Sweep(point, dt);
			_timer -= dt;
			// When NextPoint returns false (one point only), the NPC keeps sweeping at that point
			// for good.
			if (_timer <= 0f && NextPoint())
			{
				_staying = false;
			}
			break;
		case NPCCtrl.NPCAwakePattern.Vigilance:
			Sweep(point, dt);
			break;
		case NPCCtrl.NPCAwakePattern.Gaze:
			TurnTo(InGameMgr.instance.GetPlayerTransform().position, point.fRotationSpeed * dt);
			break;
		}
	}

	private bool NextPoint()
	{
		// Without _endPointObject, only the first point counts. With three points and no looping,
		// the order is 0, 1, 2, 1, 0, 1, and so on.
		int count = _npc._endPointObject == null ? 1 : _npc._arrTargetPointInfo.Length;
		if (count <= 1)
		{
			return false;
		}
		if (_npc._loopMoving)
		{
			_pointIdx = (_pointIdx + 1) % count;
			return true;
		}
		if (_pointIdx + _pointDir < 0 || _pointIdx + _pointDir >= count)
		{
			_pointDir = -_pointDir;
		}
		_pointIdx += _pointDir;
		return true;
	}

	private void Sweep(stTargetPointInfo point, float dt)
	{
		// Swings back and forth between start and end angle, switching target each time one is
		// reached.
		if (TurnToAngle(_sweepToEnd ? point.fAngleEnd : point.fAngleStart, point.fRotationSpeed * dt))
		{
			_sweepToEnd = !_sweepToEnd;
		}
	}

	private void LookForPlayer()
	{
		if ((_npc._npcSense & NPCCtrl.NPCSense.Sight) != 0 && _npc.IsSeePlayer())
		{
			_npc.SetAlertLineOfSight(true);
			_npc.NVAgentStop();
			_state = NPCCtrl.NPCState.Find;
			_timer = _findTime;
		}
	}

	// 청각: 들을 수 있는 거리에서 다른 NPC 가 죽으면 잠에서 깨고 _npcResponse 대로 반응한다
	public void AlertOtherNPCDead(int deadNpcID)
	{
		// Ignored when dead, without hearing, or in any state that NPCCtrl.NPCState orders after
		// Think.
		if (_npc._isDead || (_npc._npcSense & NPCCtrl.NPCSense.Hearing) == 0 || _state > NPCCtrl.NPCState.Think)
		{
			return;
		}
		NPCCtrl dead = InGameMgr.instance.GetNPCCtrl(deadNpcID);
		if (dead == null || !MyUtil.GetInDistance(_npc.GetPosition(), dead.GetPosition(), _hearingDistance))
		{
			return;
		}
		_thinkTarget = dead.GetPosition();
		_heard = true;
		// A sleeping NPC only starts waking here; _heard defers the response to WakeUp.
		if (_state == NPCCtrl.NPCState.Sleep)
		{
			_npc._animator.SetTrigger("tWakening");
			_state = NPCCtrl.NPCState.Wakening;
			_timer = _npc._sleepTime;
		}
		else if (_state != NPCCtrl.NPCState.Wakening)
		{
			Respond();
		}
	}

	private void Respond()
	{
		_heard = false;
		// Depends on the order of NPCCtrl.NPCResponse: values outside Stop..Go cause no reaction.
		if (_npc._npcResponse < NPCCtrl.NPCResponse.Stop || _npc._npcResponse > NPCCtrl.NPCResponse.Go)
		{
			return;
		}
		_npc.NVAgentStop();
		_state = NPCCtrl.NPCState.Think;
		_timer = _thinkTime;
		// Stop just stands. StopAndSee turns toward the spot. Go walks there first, then turns,
		// and the think timer does not run while walking.
		_thinkLook = _npc._npcResponse != NPCCtrl.NPCResponse.Stop;
		_thinkGo = _npc._npcResponse == NPCCtrl.NPCResponse.Go;
	}

	private void UpdateThink(float dt)
	{
		if (_thinkGo)
		{
			MoveTo(_thinkTarget, _npc._chaseSpeed, dt);
			if (Arrived(_thinkTarget, 1f))
			{
				_npc.NVAgentStop();
				_thinkGo = false;
			}
			return;
		}
		if (_thinkLook)
		{
			TurnTo(_thinkTarget, _turnSpeed * dt);
		}
		_timer -= dt;
		if (_timer <= 0f)
		{
			_state = NPCCtrl.NPCState.Awake;
			// Clearing _staying makes a patroller walk back to its current point before resuming.
			_staying = false;
		}
	}

	public void StartChase()
	{
		_npc.SetAlertLineOfSight(true);
		_npc.SetNVAgentSpeed(_npc._chaseSpeed);
		_npc.NVAgentResume();
		_state = NPCCtrl.NPCState.Chase;
	}

	// 쫓는 대상: _chaseWife 이고 아내가 있으면 아내, 아니면 플레이어
	private bool ChaseWife()
	{
		return _npc._chaseWife && InGameMgr.instance._wifeObject != null;
	}

	private Vector3 ChaseTarget()
	{
		return ChaseWife() ? InGameMgr.instance.GetWifePosition() : InGameMgr.instance.GetPlayerTransform().position;
	}

	private void UpdateChase(float dt)
	{
		// 디펜스: 정해진 경유지를 먼저 지난다
		if (_chaseTargetIdx < _npc._defenceChaseTargetInfo.targetCount)
		{
			Vector3 via = _npc._defenceChaseTargetInfo.targetPositions[_chaseTargetIdx];
			MoveTo(via, _npc._chaseSpeed, dt);
			if (Arrived(via, 0.5f))
			{
				_chaseTargetIdx++;
			}
			return;
		}
		Vector3 target = ChaseTarget();
		// _timer set to 0 makes the first hit land on the next update.
		if (Arrived(target, _attackDistance))
		{
			_npc.NVAgentStop();
			_state = NPCCtrl.NPCState.Attack;
			_timer = 0f;
			return;
		}
		MoveTo(target, _npc._chaseSpeed, dt);
	}

	private void UpdateAttack(float dt)
	{
		Vector3 target = ChaseTarget();
		TurnTo(target, _turnSpeed * dt);
		if (!Arrived(target, _attackDistance))
		{
			// _chaseTargetIdx is untouched, so waypoints already passed are not repeated.
			StartChase();
			return;
		}
		_timer -= dt;
		if (_timer > 0f)
		{
			return;
		}
		// One hit per _attackInterval, i.e. once a second. The wife takes priority over the
		// player, and a Big NPC knocks the player back with force.
		_timer = _attackInterval;
		if (ChaseWife())
		{
			InGameMgr.instance.SetWifeDamaged();
		}
		else if (_npc._npcLookType == NPCCtrl.NPCLookType.Big)
		{
			InGameMgr.instance.PlayerDamageForce(_bigAttackForce);
		}
		else
		{
			InGameMgr.instance.PlayerDamage();
		}
	}

	// 리더: InGameMgr.MatchUpNPCResurrection 이 정해 준 죽은 NPC 를 (멀면 순간이동해서) 되살린다
	public void SetResurrectionTarget(int targetNpcID)
	{
		NPCCtrl target = InGameMgr.instance.GetNPCCtrl(targetNpcID);
		target.SetRebirthTargetFlag();
		_spellCenter = target.GetDeadBodyCenter();
		_npc.SetSpellTargetInfo(_spellCenter, NPCCtrl.SpellTargetType.NPC, targetNpcID);
		_npc.NVAgentStop();
		// On a retarget mid-spell, the earlier saved state is kept so the spell does not end by
		// returning to Spell.
		if (_state != NPCCtrl.NPCState.Spell)
		{
			_stateBeforeSpell = _state;
		}
		_state = NPCCtrl.NPCState.Spell;
		// Teleports only when the corpse centre is more than 4 units away.
		_nowTeleporting = !MyUtil.GetInDistance(_npc.GetPosition(), _spellCenter, _spellDistance);
		_timer = 0f;
	}

	private void UpdateSpell(float dt)
	{
		if (_nowTeleporting)
		{
			// Teleport timeline: from 0 to 0.3 s the scale shrinks from 1 to 0; crossing 0.3 s
			// warps once (wasGone prevents a repeat); from 0.3 to 0.6 s it grows back. Example:
			// 0.15 s and 0.45 s both give scale 0.5.
			bool wasGone = _timer >= _teleportTime;
			_timer += dt;
			if (!wasGone && _timer >= _teleportTime)
			{
				// 시체 옆 1.5m 에 나타난다
				Vector3 dir = _npc.GetPosition() - _spellCenter;
				dir.y = 0f;
				// Lands 1.5 units from the corpse toward where the NPC stood, keeping its own
				// height. If both share the same horizontal spot, the normalised direction is zero
				// and it lands on the centre.
				Vector3 pos = _spellCenter + dir.normalized * 1.5f;
				pos.y = _npc.GetPosition().y;
				_npc._nvAgent.Warp(pos);
			}
			float scale = Mathf.Abs(_timer - _teleportTime) / _teleportTime;
			if (_timer >= _teleportTime * 2f)
			{
				scale = 1f;
				_nowTeleporting = false;
				_timer = 0f;
			}
			_npc.SetModelScaleXZ(scale);
			_npc.SetLookTypeEffectScale(scale);
			return;
		}
		// When the NPC is not casting, this faces the corpse with a full 360° step so it always
		// arrives, starts the cast and sets the countdown. Later frames count the countdown down.
		if (!_npc.NowCasting())
		{
			TurnTo(_spellCenter, 360f);
			_npc.CastResurrection(true, _castTime);
			_npc.SetSpellEffectPosition(0, _spellCenter);
			_timer = _castTime;
			return;
		}
		_timer -= dt;
		if (_timer <= 0f)
		{
			_npc.CastResurrection(false, 0f);
			_state = _stateBeforeSpell;
			// The agent was stopped for the spell, so a Chase or Attack state is resumed through
			// StartChase.
			if (_state == NPCCtrl.NPCState.Chase || _state == NPCCtrl.NPCState.Attack)
			{
				StartChase();
			}
		}
	}

	private void MoveTo(Vector3 target, float speed, float dt)
	{
		// Called every frame, so the agent is resumed and its destination refreshed while the
		// target moves.
		_npc.SetNVAgentSpeed(speed);
		_npc.NVAgentResume();
		_npc._nvAgent.SetDestination(target);
		TurnTo(target, _turnSpeed * dt);
	}

	private bool Arrived(Vector3 target, float distance)
	{
		return MyUtil.CheckArrive(_npc.GetPosition(), target, distance, false);
	}

	private void TurnTo(Vector3 target, float step)
	{
		TurnToAngle(MyUtil.Get2DAngleFromVectorXZ(_npc.GetPosition(), target), step);
	}

	// y 축 각도를 step 만큼 목표 각도로 돌린다. 도달하면 true
	private bool TurnToAngle(float angle, float step)
	{
		float current = _npc._npcTr.eulerAngles.y;
		// % 360 brings target angles such as 400 back to 40 before comparison.
		float diff = MyUtil.GetVelocityFasterToTarget(current, angle % 360f);
		bool arrived = Mathf.Abs(diff) <= step;
		// Snaps exactly onto the target angle when within one step; otherwise turns one step in
		// the direction of diff's sign.
		_npc._npcTr.rotation = Quaternion.Euler(0f, arrived ? angle : current + (diff > 0f ? step : -step), 0f);
		return arrived;
	}
}
