// Story level scenes (one per row of the level table, named by its sceneName column) and scEnding.
// The builders below are shared: defence/target, NPC layouts, replays and the tutorial reuse them.
//   BuildInGameCore(mode)  camera, light, ground, player, empty _npcGroup, InGameMgr (mode), InGameUIMgr; returns InGameMgr
//   BuildPlayer(hide, fire) "Player" (PlayerCtrl, Animator with the PlayerState_* graph, bow, arrow prefab) under "PC"
//   BuildNPC(group, name, position, yAngle)  a standing NPC (NPCCtrl, Animator, NavMeshAgent, collider + relay, sight)
//   AddLevelLayout(level, npcGroup)  per-level hook: called after the two default NPCs are placed
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static partial class Scenes
{
	// 플레이어는 원점에서 +z 를 바라보고, NPC 는 그 앞 일직선에 선다
	public static readonly Vector3 PlayerHidePosition = new Vector3(0f, 0f, 0f);
	public static readonly Vector3 PlayerFirePosition = new Vector3(0f, 0f, 1.5f);
	public static readonly Vector3[] DefaultNPCPositions = { new Vector3(0f, 0f, 8f), new Vector3(0f, 0f, 12f) };

	static partial void AddLevelLayout(int level, GameObject npcGroup);

	static partial void RegisterLevels()
	{
		TextAsset table = (TextAsset)Resources.Load("Data/Level");
		string[] lines = table.text.Replace("\r", "").Split('\n');
		int column = Array.IndexOf(lines[0].Split('\t'), "sceneName");
		int level = 0;
		for (int i = 1; i < lines.Length; i++)
		{
			if (lines[i].Length == 0)
				continue;
			int thisLevel = level++;
			Engine.RegisterScene(lines[i].Split('\t')[column], () => BuildLevel(thisLevel));
		}
	}

	static partial void RegisterEnding()
	{
		Engine.RegisterScene("scEnding", () => Root<EndingCtrl>("Canvas"));
	}

	public static void BuildLevel(int level)
	{
		InGameMgr mgr = BuildInGameCore(InGameMgr.InGameMode.Story);
		for (int i = 0; i < DefaultNPCPositions.Length; i++)
			BuildNPC(mgr._npcGroup, "NPC_" + i, DefaultNPCPositions[i], 0f);
		AddLevelLayout(level, mgr._npcGroup);
	}

	public static InGameMgr BuildInGameCore(InGameMgr.InGameMode mode)
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 3f, -4f);
		camera.AddComponent<Camera>();

		GameObject light = new GameObject("DefaultDirectionalLight");
		light.AddComponent<Light>();

		// 바닥 (죽은 NPC 의 피 자국)
		GameObject ground = new GameObject("Ground");
		ground.tag = "Surface";
		BoxCollider groundCollider = ground.AddComponent<BoxCollider>();
		groundCollider.size = new Vector3(100f, 0.1f, 100f);
		groundCollider.center = new Vector3(0f, -0.05f, 0f);

		BuildPlayer(PlayerHidePosition, PlayerFirePosition);

		InGameMgr mgr = new GameObject("InGameMgr").AddComponent<InGameMgr>();
		mgr._eInGameMode = mode;
		mgr._npcGroup = new GameObject("_npcGroup");
		mgr._lightObject = light;

		BuildInGameUI();
		return mgr;
	}

	public static InGameUIMgr BuildInGameUI()
	{
		InGameUIMgr ui = Root<InGameUIMgr>("Canvas");
		ui.gameObject.AddComponent<CanvasScaler>();
		ui._arrowJoystick = Child(ui, "_arrowJoystick");
		ui._arrowJoystick.AddComponent<ArrowJoystickCtrl>();

		// 스킬 레벨별 아이콘 (스킬 테이블의 레벨 수만큼)
		DataMgr data = DataMgr.Instance;
		SkillIconSpriteList icons = Child(ui, "_skillIconArrPrefab").AddComponent<SkillIconSpriteList>();
		icons._iconSpriteArr_DetailedAngle = new Sprite[data.GetSkillInfoDataLenthWithSkillType((int)InGameMgr.SkillType.DetailedAngle)];
		icons._iconSpriteArr_Penetrate = new Sprite[data.GetSkillInfoDataLenthWithSkillType((int)InGameMgr.SkillType.Penetrate)];
		icons._iconSpriteArr_Concentrate = new Sprite[data.GetSkillInfoDataLenthWithSkillType((int)InGameMgr.SkillType.Concentrate)];
		icons._iconSpriteArr_MultiShot = new Sprite[data.GetSkillInfoDataLenthWithSkillType((int)InGameMgr.SkillType.MultiShot)];
		icons._iconSpriteArr_BentShot = new Sprite[data.GetSkillInfoDataLenthWithSkillType((int)InGameMgr.SkillType.BentShot)];
		ui._skillIconArrPrefab = icons.gameObject;

		// 방어 모드 결과의 메달 (랭크별 아이콘)
		ModeMedalCtrl medal = Child(ui, "_defenceMedalObject").AddComponent<ModeMedalCtrl>();
		IconListCtrl medalIcons = Child(ui, "_medalIconList").AddComponent<IconListCtrl>();
		medalIcons._iconSpiriteArr = new Sprite[data.GetDefenceRankCount()];
		medal._iconArrPrefab = medalIcons.gameObject;
		ui._defenceMedalObject = medal.gameObject;
		return ui;
	}

	static GameObject Obj(string name, GameObject parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	public static PlayerCtrl BuildPlayer(Vector3 hidePosition, Vector3 firePosition)
	{
		// 스킨은 Player 의 부모 아래에 생성된다
		GameObject pcRoot = new GameObject("PC");
		GameObject player = Obj("Player", pcRoot, hidePosition);
		player.tag = "Player";
		BoxCollider body = player.AddComponent<BoxCollider>();
		body.size = new Vector3(0.6f, 1.8f, 0.6f);
		body.center = new Vector3(0f, 0.9f, 0f);
		player.AddComponent<NavMeshAgent>();
		BuildPlayerAnimator(player.AddComponent<Animator>());

		PlayerCtrl pc = player.AddComponent<PlayerCtrl>();
		pc._hidePosition = Obj("_hidePosition", pcRoot, hidePosition);
		pc._firePosition = Obj("_firePosition", pcRoot, firePosition);
		pc._outPosition = Obj("_outPosition", pcRoot, hidePosition + (hidePosition - firePosition).normalized * 5f);
		pc._shotPoint = Obj("_shotPoint", player, new Vector3(0f, 1.3f, 0.6f));
		pc._trajectoryLine = Obj("_trajectoryLine", pc._shotPoint, Vector3.zero);
		pc._trajectoryLine.AddComponent<LineRenderer>().positionCount = 30;
		pc._rightHand = Obj("_rightHand", player, new Vector3(0.2f, 1.3f, 0.1f));
		pc._inHandBow = Obj("_inHandBow", player, new Vector3(-0.2f, 1.3f, 0.5f));
		pc._inHandBow.AddComponent<BowCtrl>();
		pc._inBoxArrows = new GameObject[5];
		pc._arrow = BuildArrowPrefab();
		return pc;
	}

	public static GameObject BuildArrowPrefab()
	{
		GameObject arrow = Engine.Prefab("Arrow");
		arrow.tag = Enums.StaticObjectTag.ARROW;
		// 화살촉이 원점, 몸통은 뒤로 (한 프레임 이동 거리보다 길게)
		BoxCollider coll = arrow.AddComponent<BoxCollider>();
		coll.isTrigger = true;
		coll.size = new Vector3(0.05f, 0.05f, 0.8f);
		coll.center = new Vector3(0f, 0f, -0.4f);
		Rigidbody rbody = arrow.AddComponent<Rigidbody>();
		rbody.isKinematic = true;
		rbody.useGravity = false;
		arrow.AddComponent<ArrowCtrl>();
		return arrow;
	}

	// The player's animator graph: hide -> walk to the fire position -> draw -> overdraw; the shot, re-arming and the dodge
	// back happen in the PlayerState_* behaviours on these states.
	static void BuildPlayerAnimator(Animator animator)
	{
		animator.AddState("Hide", 1f, new PlayerState_Hide());
		animator.AddState("WalkForward", 0.4f, new PlayerState_WalkForward());
		animator.AddState("DrawArrow", 0.3f, new PlayerState_DrawArrow());
		animator.AddState("Overdraw", 1f, new PlayerState_Overdraw());
		animator.AddState("Shot", 0.2f, new PlayerState_Shot());
		animator.AddState("After_Shot", 0.3f, new PlayerState_After_Shot());
		animator.AddState("DodgeBackward", 0.4f, new PlayerState_DodgeBackward());
		animator.AddState("Hit", 1f);
		animator.AddState("Run", 1f);
		animator.SetDefaultState("Hide");

		animator.AddTransition("Hide", "WalkForward", "bDraw");
		animator.AddTransition("WalkForward", "DodgeBackward", "tCancel");
		animator.AddTransition("WalkForward", "DrawArrow", "exit");
		animator.AddTransition("DrawArrow", "Shot", "tShot");
		animator.AddTransition("DrawArrow", "DodgeBackward", "tCancel");
		animator.AddTransition("DrawArrow", "Overdraw", "exit");
		animator.AddTransition("Overdraw", "Shot", "tShot");
		animator.AddTransition("Overdraw", "DodgeBackward", "tCancel");
		animator.AddTransition("Shot", "After_Shot", "exit");
		animator.AddTransition("After_Shot", "DrawArrow", "exit", "bDraw");
		animator.AddTransition("After_Shot", "DodgeBackward", "exit");
		animator.AddTransition("DodgeBackward", "Hide", "exit");
		animator.AddTransition("Any", "Hit", "tHit");
		animator.AddTransition("Hit", "Hide", "tRecover");
		animator.AddTransition("Any", "Run", "tRun");

		animator.AddEvent("WalkForward", 0.3f, "CreatLeftFootMark");
		animator.AddEvent("WalkForward", 0.8f, "CreatRightFootMark");
		animator.AddEvent("DodgeBackward", 0.3f, "CreatRightFootMark");
		animator.AddEvent("DodgeBackward", 0.8f, "CreatLeftFootMark");
	}

	public static NPCCtrl BuildNPC(GameObject npcGroup, string name, Vector3 position, float yAngle)
	{
		GameObject npc = Obj(name, npcGroup, position);
		npc.transform.rotation = Quaternion.Euler(0f, yAngle, 0f);
		npc.AddComponent<NavMeshAgent>();
		npc.AddComponent<Animator>();
		BoxCollider body = npc.AddComponent<BoxCollider>();
		body.size = new Vector3(0.8f, 1.8f, 0.8f);
		body.center = new Vector3(0f, 0.9f, 0f);
		npc.AddComponent<NPCColliderRelay>();
		Obj("LineOfSight", npc, new Vector3(0f, 1.6f, 0f)).AddComponent<LineOfSight>();

		NPCCtrl ctrl = npc.AddComponent<NPCCtrl>();
		ctrl._headModel = Obj("_headModel", npc, new Vector3(0f, 1.6f, 0f));
		// 관절이 없으니 무거운 머리가 몸에 붙은 관절을 대신한다 (부활 위치는 머리와 두 발의 가운데)
		Rigidbody head = ctrl._headModel.AddComponent<Rigidbody>();
		head.mass = 1000f;
		head.useGravity = false;
		return ctrl;
	}
}
