// Defence mode (scDefence_2) and target range (scTarget_1): the shared in-game core plus the mode's manager.
//   scDefence_2: DefenceMgr with one mob prefab per DefenceMgr.DefenceMobType, three spawn points ahead of the player
//                and a way point per spawn point between it and the player; the pooled explosion effect.
//   scTarget_1:  TargetRangeMgr and three TargetBoardCtrl boards (each with its broken-paper decal) facing the player.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Vector3[] DefenceSpawnPoints = { new Vector3(-8f, 0f, 24f), new Vector3(0f, 0f, 26f), new Vector3(8f, 0f, 24f) };
	static readonly Vector3[] DefenceWayPoints = { new Vector3(-2f, 0f, 10f), new Vector3(0f, 0f, 12f), new Vector3(2f, 0f, 10f) };
	public static readonly Vector3[] TargetBoardPositions = { new Vector3(0f, 1.3f, 10f), new Vector3(-3f, 1.3f, 15f), new Vector3(3f, 1.3f, 20f) };

	static partial void RegisterModes()
	{
		Engine.RegisterScene("scDefence_2", BuildDefence);
		Engine.RegisterScene("scTarget_1", BuildTargetRange);
	}

	static void BuildDefence()
	{
		InGameMgr mgr = BuildInGameCore(InGameMgr.InGameMode.Defence);
		mgr._npcExplosionPrefab = Engine.Prefab("NPCExplosion");
		mgr._npcExplosionPrefab.AddComponent<NPCExplosionEffect>();

		DefenceMgr defence = new GameObject("DefenceMgr").AddComponent<DefenceMgr>();
		defence._mobPosition = new GameObject("MobPosition");
		defence._mobPrefabs = new GameObject[(int)DefenceMgr.DefenceMobType.Max];
		for (int i = 0; i < defence._mobPrefabs.Length; i++)
			defence._mobPrefabs[i] = BuildMobPrefab((DefenceMgr.DefenceMobType)i);

		defence._spawnPoints = new GameObject[DefenceSpawnPoints.Length];
		defence._wayPoints = new GameObject[DefenceWayPoints.Length];
		for (int i = 0; i < DefenceSpawnPoints.Length; i++)
		{
			defence._spawnPoints[i] = Obj("SpawnPoint_" + i, null, DefenceSpawnPoints[i]);
			defence._wayPoints[i] = Obj("WayPoint_" + i, null, DefenceWayPoints[i]);
		}
		defence._scoreObject = ScoreText(defence);
	}

	// 몹 원본: 프리팹 아래의 NPC (씬에 속하지 않아 Awake 없이 복제만 된다)
	static GameObject BuildMobPrefab(DefenceMgr.DefenceMobType type)
	{
		NPCCtrl npc = BuildNPC(Engine.Prefab("Mob_" + type), "Mob_" + type, Vector3.zero, 0f);
		switch (type)
		{
			case DefenceMgr.DefenceMobType.Small:
				npc._npcLookType = NPCCtrl.NPCLookType.Small;
				break;
			case DefenceMgr.DefenceMobType.Explosion:
				npc._npcDeadEffect = NPCCtrl.NPCDeadEffect.Explosion;
				BuildNPCAnimator(npc.GetComponent<Animator>());
				break;
			case DefenceMgr.DefenceMobType.Big:
				npc._npcLookType = NPCCtrl.NPCLookType.Big;
				npc._lookTypeEffect = Obj("_lookTypeEffect", npc.gameObject, new Vector3(0f, 1.8f, 0.3f));
				npc._lookTypeEffect.AddComponent<HornCtrl>();
				break;
			case DefenceMgr.DefenceMobType.LeaderAttack:
			case DefenceMgr.DefenceMobType.LeaderRessurection:
				npc._npcLookType = NPCCtrl.NPCLookType.Leader;
				npc._spellEffectObjects = new GameObject[4];
				if (type == DefenceMgr.DefenceMobType.LeaderRessurection)
					npc._npcResponse = NPCCtrl.NPCResponse.Resurrection;
				break;
		}
		return npc.gameObject;
	}

	static void BuildTargetRange()
	{
		BuildInGameCore(InGameMgr.InGameMode.TargetRange);

		TargetRangeMgr range = new GameObject("TargetRangeMgr").AddComponent<TargetRangeMgr>();
		range._scoreObject = ScoreText(range);

		for (int i = 0; i < TargetBoardPositions.Length; i++)
		{
			// 플레이어 쪽을 바라보는 과녁 (링 반지름 0.644 까지)
			GameObject board = Obj("TargetBoard_" + i, null, TargetBoardPositions[i]);
			board.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			board.AddComponent<BoxCollider>().size = new Vector3(1.4f, 1.4f, 0.1f);
			TargetBoardCtrl ctrl = board.AddComponent<TargetBoardCtrl>();
			ctrl._brokenDecal = Obj("_brokenDecal", board, Vector3.zero);
		}
	}

	// 떠오르는 점수 원본
	static GameObject ScoreText(Component mgr)
	{
		GameObject score = Child(mgr, "ScoreText");
		score.AddComponent<Text>();
		return score;
	}
}
