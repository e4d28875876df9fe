/*
 * Runs defence mode. After an initial delay it starts numbered waves and spawns pooled mobs one at
 * a time. It also regrows arrows over time. On a continue it clears the field and restarts the
 * current wave. Update drives UpdateWave and then UpdateArrowGen, but only while InGameMgr reports
 * Play and is not paused, and it uses InGameMgr's in-game delta time. Spawned mobs are registered
 * with InGameMgr, whose live-NPC count can end a wave early. PushMob unregisters them and returns
 * them to per-type lists that PopMob reuses before instantiating new ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 디펜스 모드 씬 관리: 몹 풀, 웨이브 출현, 화살 재생성, 점수 표시, 이어하기
public class DefenceMgr : ModeScoreMgr
{
	// 값은 DataMgr.GetDefenceMobScore의 인덱스, _mobPrefabs의 인덱스
	public enum DefenceMobType
	{
		/// <summary>
		/// Order matters. Each int value indexes _mobPools and _mobPrefabs, and Max sizes the pool
		/// array. GetWaveMobType uses LeaderAttack's value both as the first wave that gets a
		/// leader and as the exclusive upper bound for ordinary types.
		/// </summary>
		Normal,
		Small,
		Explosion,
		Big,
		LeaderAttack,
		LeaderRessurection,
		Max
	}

	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened DefenceMgr.
	/// </summary>
	public static DefenceMgr instance = null;

	public GameObject _mobPosition;             // 출현한 몹의 부모
	public GameObject[] _mobPrefabs;            // DefenceMobType 순서
	public GameObject[] _spawnPoints;           // 출현 위치
	public GameObject[] _wayPoints;             // 출현 위치별 경유지 (플레이어로 가기 전)

	public float _firstWaveDelay = 2f;
	public float _waveTime = 20f;               // 웨이브 최대 길이
	public float _spawnGapTime = 1.5f;          // 웨이브 안 출현 간격
	public int _waveMobCount = 3;               // 첫 웨이브 몹 수
	public int _waveMobCountMax = 12;
	public float _mobSpeed = 1.2f;
	public float _mobSpeedUp = 0.1f;            // 웨이브마다 속도 증가
	public float _arrowGenTime = 5f;            // 화살 재생성 시간

	/// <summary>
	/// One list per DefenceMobType, indexed by the type's int value. Each list holds inactive mobs
	/// waiting to be reused.
	/// </summary>
	private List<GameObject>[] _mobPools;
	/// <summary>
	/// Every mob ever instantiated is listed once here, whether active or pooled. SetShadowOption
	/// and DefenceContinue rely on this to reach all of them.
	/// </summary>
	private List<NPCCtrl> _allMobs = new List<NPCCtrl>();

	/// <summary>
	/// A value of -1 means the first-wave delay is still running; UpdateWave only counts time until
	/// _firstWaveDelay is reached. From 0 upward it is the current wave index, which also feeds the
	/// speed and mob-type formulas.
	/// </summary>
	private int _wave = -1;
	private float _waveTimer;
	private int _waveSpawnLeft;
	private float _spawnTimer;
	private int _nextMobID;
	private float _arrowGenTimer;

	void Awake()
	{
		instance = this;

		_mobPools = new List<GameObject>[(int)DefenceMobType.Max];
		for (int i = 0; i < _mobPools.Length; i++)
		{
			_mobPools[i] = new List<GameObject>();
		}
		// _scoreObject is the template that CreateScore clones, so the original itself is kept
		// hidden.
		_scoreObject.SetActive(false);
	}

	void Update()
	{
		if (InGameMgr.instance.GetInGameState() != InGameMgr.InGameState.Play || InGameMgr.instance.GetPause())
		{
			return;
		}

		float deltaTime = InGameMgr.instance.GetInGameDeltaTime();

		UpdateWave(deltaTime);
		UpdateArrowGen(deltaTime);
	}

	//////////////////////////////////////////////////////////////wave
	private void UpdateWave(float deltaTime)
	{
		_waveTimer += deltaTime;

		if (_wave < 0)
		{
			if (_waveTimer >= _firstWaveDelay)
			{
				StartWave(0);
			}
			return;
		}

		// A wave has two phases. First, all _waveSpawnLeft mobs are spawned, one every
		// _spawnGapTime. Then it waits until _waveTime has passed since StartWave or no live NPC
		// remains. _waveTimer includes the spawn phase, so with the defaults wave 0 spawns at
		// about 0, 1.5 and 3 s, and wave 1 starts at 20 s at the latest.
		if (_waveSpawnLeft > 0)
		{
			_spawnTimer += deltaTime;
			if (_spawnTimer >= _spawnGapTime)
			{
				_spawnTimer = 0f;
				_waveSpawnLeft--;
				// Speed grows linearly with the wave index. With the defaults, wave 3 gives 1.2 +
				// 0.1 × 3 = 1.5.
				SpawnMob(GetWaveMobType(_wave), _mobSpeed + _mobSpeedUp * _wave);
			}
		}
		else if (_waveTimer >= _waveTime || InGameMgr.instance.GetLiveNPCCount() == 0)
		{
			StartWave(_wave + 1);
		}
	}

	private void StartWave(int wave)
	{
		_wave = wave;
		_waveTimer = 0f;
		// Presetting the timer to the full gap makes the first mob of a wave spawn on the very
		// next update.
		_spawnTimer = _spawnGapTime;
		// Mob count is 3 + wave, capped at 12 with the defaults: wave 0 gets 3 mobs, and wave 9
		// and later get 12.
		_waveSpawnLeft = Math.Min(_waveMobCount + wave, _waveMobCountMax);
	}

	// 웨이브가 오를수록 강한 몹이 섞인다. LeaderAttack 웨이브부터는 웨이브 첫 몹이 리더 (공격, 부활 번갈아)
	private DefenceMobType GetWaveMobType(int wave)
	{
		// This runs after _waveSpawnLeft has already been decremented, so "full count minus one"
		// identifies the first mob of the wave. From wave 4 on, that first mob is a LeaderAttack
		// on even waves and a LeaderRessurection on odd ones.
		if (_waveSpawnLeft == Math.Min(_waveMobCount + wave, _waveMobCountMax) - 1 && wave >= (int)DefenceMobType.LeaderAttack)
		{
			return (wave % 2 == 0) ? DefenceMobType.LeaderAttack : DefenceMobType.LeaderRessurection;
		}
		// The integer Random.Range excludes its maximum. Wave 0 yields only Normal, wave 2 picks
		// from Range(0, 3) (Normal, Small or Explosion), and wave 3 and later can also give Big.
		return (DefenceMobType)UnityEngine.Random.Range(0, Math.Min(wave + 1, (int)DefenceMobType.LeaderAttack));
	}

	private void SpawnMob(DefenceMobType type, float speed)
	{
		GameObject mob = PopMob(type);
		NPCCtrl npc = mob.GetComponent<NPCCtrl>();

		int pointIdx = UnityEngine.Random.Range(0, _spawnPoints.Length);
		Vector3[] targetPositions = null;
		// A waypoint is used only when _wayPoints has an entry at the chosen spawn index;
		// otherwise the mob gets null target positions.
		if (_wayPoints != null && pointIdx < _wayPoints.Length)
		{
			targetPositions = new Vector3[] { _wayPoints[pointIdx].transform.position };
		}

		npc.SetDefenceModeType(type);
		// IDs keep increasing across reuse, so a pooled mob gets a new ID each time it spawns.
		npc.SetID(_nextMobID++);
		npc.InitDefenceModeNPC(_spawnPoints[pointIdx].transform.position, targetPositions, speed);
		mob.SetActive(true);
		npc.SetActiveUnderShadow(!DataMgr.Instance.GetShadowFlag());

		// Registering the mob makes it count toward InGameMgr's live NPCs, which UpdateWave checks
		// to end a wave early.
		InGameMgr.instance.AddNPCCtrlToList(npc);
	}

	private GameObject PopMob(DefenceMobType type)
	{
		List<GameObject> pool = _mobPools[(int)type];
		if (pool.Count > 0)
		{
			// Pops from the end, so the most recently returned mob is reused first.
			GameObject mob = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			return mob;
		}

		// New mobs are created inactive under _mobPosition, and SpawnMob activates them after
		// initialising. Only newly created mobs are added to _allMobs, so reuse never duplicates
		// an entry.
		GameObject newMob = Instantiate(_mobPrefabs[(int)type], _mobPosition.transform);
		newMob.SetActive(false);
		_allMobs.Add(newMob.GetComponent<NPCCtrl>());
		return newMob;
	}

	// 죽은 몹을 풀로 돌려받는다 (NPCCtrl.DeleteMob)
	public void PushMob(GameObject mob, DefenceMobType type)
	{
		// type must be the mob's own type, because the mob is filed in that pool and will later be
		// popped as that type.
		InGameMgr.instance.RemoveNPCCtrlInList(mob.GetComponent<NPCCtrl>());
		mob.SetActive(false);
		_mobPools[(int)type].Add(mob);
	}

	//////////////////////////////////////////////////////////////arrow
	private void UpdateArrowGen(float deltaTime)
	{
		// At or above the DefenceArrowCount setting the timer is held at 0, so regrowth starts
		// from zero once an arrow is spent. Below the cap, RecoverArrowCount is called once every
		// _arrowGenTime seconds.
		if (InGameMgr.instance.GetHaveArrowCount() >= DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.DefenceArrowCount))
		{
			_arrowGenTimer = 0f;
			return;
		}

		_arrowGenTimer += deltaTime;
		if (_arrowGenTimer >= _arrowGenTime)
		{
			_arrowGenTimer = 0f;
			InGameMgr.instance.RecoverArrowCount();
		}
	}

	// 화살 재생성 진행률 0~1 (UI 게이지)
	public float GetArrowGenTimeR()
	{
		// Example: 2.5 s into a 5 s regrowth gives 0.5. At the arrow cap it stays 0.
		return _arrowGenTimer / _arrowGenTime;
	}

	//////////////////////////////////////////////////////////////option
	// 풀에 있는 몹까지 그림자 설정 (출현 중인 몹은 InGameMgr.SetShadowOption)
	public void SetShadowOption()
	{
		// Walks _allMobs, so both pooled and active mobs get the current shadow flag.
		for (int i = 0; i < _allMobs.Count; i++)
		{
			_allMobs[i].SetActiveUnderShadow(!DataMgr.Instance.GetShadowFlag());
		}
	}

	//////////////////////////////////////////////////////////////continue
	// 보상 광고 후 이어하기
	public void StartDefenceContinue()
	{
		InGameMgr.instance.UseContinue();
		StartCoroutine(DefenceContinue());
	}

	IEnumerator DefenceContinue()
	{
		// 쓰러진 몹이 가라앉아 풀로 돌아오도록 _isDead를 세운다 (KillAllMonster의 SetDie도 세운다)
		for (int i = 0; i < _allMobs.Count; i++)
		{
			if (_allMobs[i].gameObject.activeSelf)
			{
				// Only active mobs are marked; pooled ones are already inactive.
				_allMobs[i]._isDead = true;
			}
		}
		InGameMgr.instance.RecoverPlayer();
		InGameMgr.instance.KillAllMonster();
		InGameMgr.instance.RecoverArrowCount();

		// WaitForSeconds runs on Unity's scaled time, not on InGameMgr's in-game delta.
		yield return new WaitForSeconds(1f);

		InGameMgr.instance.ContinueGame();
		// Restarts the same wave index with a reset timer and a full spawn count.
		StartWave(_wave);
	}
}
