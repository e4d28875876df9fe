// NPC layouts per story level: each kind of NPC stands where its job can meet it. BuildLevel has placed
// NPC_0 at (0,0,8) and NPC_1 at (0,0,12) (sleeping, on the player's straight line); a layout turns them into its kinds
// and adds others.
//   1 a patrolling NPC with sight (NPC_0, between (-3,0,7) and (3,0,7)); it sees the player from the east end
//   2 sleeping hearing NPCs around NPC_0: NPC_1 Go, NPC_2 (3,0,10) StopAndSee, NPC_3 (-3,0,10) Stop
//   3 NPC_0 is big, facing the player, with a HornCtrl on its look-type effect
//   4 NPC_0 explodes when killed; NPC_2 (-2,0,9) and NPC_3 (2,0,9) stand in its range, NPC_1 outside at (4,0,10)
//   5 NPC_1 is a leader that resurrects; NPC_0, its follower, stands at (-3,0,8)
//   6 the wife at (0,0,3); NPC_1 chases her from the start
using UnityEngine;

public static partial class Scenes
{
	static partial void AddLevelLayout(int level, GameObject npcGroup)
	{
		NPCCtrl[] npc = npcGroup.GetComponentsInChildren<NPCCtrl>();
		switch (level)
		{
		case 1:
			npc[0]._npcSense = NPCCtrl.NPCSense.Sight;
			npc[0]._startState = NPCCtrl.NPCState.Awake;
			npc[0]._eAwakePattern = NPCCtrl.NPCAwakePattern.Patrol;
			npc[0]._startPointObject = PatrolPoint(npcGroup, new Vector3(-3f, 0f, 7f), 90f, -90f);
			npc[0]._endPointObject = PatrolPoint(npcGroup, new Vector3(3f, 0f, 7f), 270f, -90f);
			break;
		case 2:
			Hearing(npc[1], NPCCtrl.NPCResponse.Go);
			Hearing(BuildNPC(npcGroup, "NPC_2", new Vector3(3f, 0f, 10f), 0f), NPCCtrl.NPCResponse.StopAndSee);
			Hearing(BuildNPC(npcGroup, "NPC_3", new Vector3(-3f, 0f, 10f), 0f), NPCCtrl.NPCResponse.Stop);
			break;
		case 3:
			npc[0]._npcLookType = NPCCtrl.NPCLookType.Big;
			npc[0]._chaseSpeed = 1f;
			npc[0].transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			npc[0]._lookTypeEffect = Obj("_lookTypeEffect", npc[0].gameObject, new Vector3(0f, 1.8f, 0.3f));
			npc[0]._lookTypeEffect.AddComponent<HornCtrl>();
			break;
		case 4:
			npc[0]._npcDeadEffect = NPCCtrl.NPCDeadEffect.Explosion;
			npc[1].transform.position = new Vector3(4f, 0f, 10f);		// 죽은 폭발 NPC 는 화살을 막는다
			BuildNPCAnimator(npc[0].GetComponent<Animator>());
			BuildNPC(npcGroup, "NPC_2", new Vector3(-2f, 0f, 9f), 0f);
			BuildNPC(npcGroup, "NPC_3", new Vector3(2f, 0f, 9f), 0f);
			// 풀에서 꺼내 쓰는 폭발 이펙트
			InGameMgr mgr = GameObject.Find("InGameMgr").GetComponent<InGameMgr>();
			mgr._npcExplosionPrefab = Engine.Prefab("NPCExplosion");
			mgr._npcExplosionPrefab.AddComponent<NPCExplosionEffect>();
			break;
		case 5:
			npc[0].transform.position = new Vector3(-3f, 0f, 8f);
			npc[1]._npcLookType = NPCCtrl.NPCLookType.Leader;
			npc[1]._npcResponse = NPCCtrl.NPCResponse.Resurrection;
			npc[1]._startState = NPCCtrl.NPCState.Awake;
			npc[1]._eAwakePattern = NPCCtrl.NPCAwakePattern.Vigilance;
			npc[1]._spellEffectObjects = new GameObject[4];
			break;
		case 6:
			GameObject wife = Obj("Wife", null, new Vector3(0f, 0f, 3f));
			wife.AddComponent<WifeCtrl>();
			GameObject.Find("InGameMgr").GetComponent<InGameMgr>()._wifeObject = wife;
			npc[1]._chaseWife = true;
			npc[1]._chaseSpeed = 1f;
			npc[1]._startState = NPCCtrl.NPCState.Chase;
			break;
		}
	}

	// 순찰 지점: yAngle 을 바라보고, 머무는 동안 yAngle ~ yAngle+sweep 을 둘러본다
	static GameObject PatrolPoint(GameObject npcGroup, Vector3 position, float yAngle, float sweep)
	{
		GameObject point = Obj("TargetPoint", npcGroup, position);
		point.transform.rotation = Quaternion.Euler(0f, yAngle, 0f);
		TargetPointInfo info = point.AddComponent<TargetPointInfo>();
		info._rotationSpeed = 60f;
		info._angleStart = 0f;
		info._angleEnd = sweep;
		info._stayTime = 3f;
		return point;
	}

	static void Hearing(NPCCtrl npc, NPCCtrl.NPCResponse response)
	{
		npc._npcLookType = NPCCtrl.NPCLookType.Sense;
		npc._npcSense = NPCCtrl.NPCSense.Hearing;
		npc._npcResponse = response;
	}

	// NPC 애니메이터: 폭발 NPC 는 tPreExplosion 상태가 끝나면 터진다
	public static void BuildNPCAnimator(Animator animator)
	{
		animator.AddState("Idle", 1f);
		animator.AddState("PreExplosion", 1f, new NPCState_PreExplosion());
		animator.AddState("Explosion", 1f);
		animator.AddTransition("Any", "PreExplosion", "tPreExplosion");
		animator.AddTransition("PreExplosion", "Explosion", "exit");
	}
}
