// Scene stand-ins: the smallest code that builds what each scene holds (root objects with the components the game's
// scripts attach there, and the objects they look up). Everything else comes from the engine's placeholder rule.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

// What a Toggle's or Slider's onValueChanged listener does in the scene: when the control's value changes, the handler
// the scene wired to it is called (the engine's controls keep plain state; `click Toggle#n.set_isOn true` or
// `click Slider#n.set_value 0.5` is the user's part).
public class MenuValueChanged : MonoBehaviour
{
	public Selectable _control;
	public MonoBehaviour _target;
	public string _method;
	float _last;

	void Awake()
	{
		_last = Value();
	}

	void LateUpdate()
	{
		if (Value() != _last)
		{
			_last = Value();
			_target.GetType().GetMethod(_method, BindingFlags.Public | BindingFlags.Instance).Invoke(_target, null);
		}
	}

	float Value()
	{
		Toggle toggle = _control as Toggle;
		return toggle != null ? (toggle.isOn ? 1f : 0f) : ((Slider)_control).value;
	}
}

public static class Scenes
{
	public static void RegisterAll()
	{
		Engine.RegisterScene("scTitle", BuildTitle);
		RegisterMainMenu();
		RegisterCartoon();
		RegisterLevels();
		RegisterModes();
		RegisterEnding();
	}

	static T Root<T>(string name) where T : Component
	{
		return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
	}

	static GameObject Child(Component parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	static void BuildTitle()
	{
		TitleMgr title = Root<TitleMgr>("Canvas");
		title._shaderList = new ShaderVariantCollection[1];
		// 데이터 로딩이 끝나야 켜지는 터치 화면
		title._touchScreen = Child(title, "_touchScreen", false);
		title._InAppManagerPrefab = Engine.Prefab("InAppManager");
		title._InAppManagerPrefab.AddComponent<IAPListener>();
		// TitleMgr 가 읽는 Resources/Prefab/TutorialUI: 꺼진 채 (StartTutorial 이 켠다), 튜토리얼 애니메이션 하나
		GameObject tutorialUI = Engine.Prefab("Prefab/TutorialUI");
		tutorialUI.SetActive(false);
		tutorialUI.AddComponent<TutorialUI>()._tutorialAniPrefabList = new GameObject[1];
	}

	// Scene stand-ins for the main menu (scMainMenu) and the cartoon scene (scCartoon): the objects the menu's scripts
	// sit on, the prefabs they instantiate, the arrays they index and the objects two scripts share. The rest comes
	// from the engine's placeholder rule.
	static void RegisterMainMenu()
	{
		Engine.RegisterScene("scMainMenu", BuildMainMenu);
	}

	static void RegisterCartoon()
	{
		Engine.RegisterScene("scCartoon", BuildCartoon);
	}

	static void BuildCartoon()
	{
		Root<CartoonCtrl>("Canvas");
	}

	// A UI object: screen-pixel centre and size.
	static GameObject MenuRect(GameObject go, float x, float y, float w, float h)
	{
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.position = new Vector3(x, y, 0f);
		rt.sizeDelta = new Vector2(w, h);
		return go;
	}

	static GameObject MenuPrefab(string name, float w, float h)
	{
		GameObject go = Engine.Prefab(name);
		go.AddComponent<RectTransform>().sizeDelta = new Vector2(w, h);
		return go;
	}

	static GameObject MenuNumber(GameObject go, string format)
	{
		go.AddComponent<Text>();
		go.AddComponent<MyNumber>()._format = format;
		return go;
	}

	// 메인 메뉴 3D 캐릭터: 애니메이터 (대기 -> tDraw -> 당기기 -> 오버드로 -> 대기). 오버드로 상태의 끝이 그리기 플래그를 푼다.
	static GameObject MenuHero(GameObject go)
	{
		Animator anim = go.AddComponent<Animator>();
		anim.AddState("Idle", 1f);
		anim.AddState("Draw", 0.3f);
		anim.AddState("OverDraw", 0.5f, ScriptableObject.CreateInstance<MainMenuHero_OverDraw>());
		anim.AddTransition("Idle", "Draw", "tDraw");
		anim.AddTransition("Draw", "OverDraw", "exit");
		anim.AddTransition("OverDraw", "Idle", "exit");
		anim.SetDefaultState("Idle");
		go.AddComponent<MainMenuPCCtrl>();
		return go;
	}

	static MainMenuLevelButton MenuLevelButton(GameObject go)
	{
		MainMenuLevelButton button = go.AddComponent<MainMenuLevelButton>();
		// 새 몬스터 머리 아이콘 목록 (버튼마다 하나)
		button._headIconCtrl = Child(button, "_headIconCtrl");
		button._headIconCtrl.AddComponent<IconListCtrl>()._iconSpiriteArr = new Sprite[5];
		return button;
	}

	// 세로 버튼 스크롤 목록: 스크롤 영역(MyScrollRect) 아래 content, 버튼 프리팹.
	static ButtonScrollAreaMgr MenuScrollList(GameObject owner, GameObject scrollRect, GameObject buttonPrefab, int gap)
	{
		ButtonScrollAreaMgr list = owner.AddComponent<ButtonScrollAreaMgr>();
		list._direction = ButtonScrollAreaMgr.ScrollDirection.V;
		list._buttonGab = gap;
		list._upDownGab = gap;
		list._buttonPrefab = buttonPrefab;
		MyScrollRect view = scrollRect.AddComponent<MyScrollRect>();
		list._scrollRect = scrollRect;
		RectTransform srt = scrollRect.GetComponent<RectTransform>();
		list._contentView = MenuRect(Child(scrollRect.transform, "Content"), srt.position.x, srt.position.y, srt.sizeDelta.x, srt.sizeDelta.y);
		view.content = list._contentView.GetComponent<RectTransform>();
		return list;
	}

	// 스킨 수: IAP 표의 줄에서 광고 제거 줄을 뺀 만큼
	static int SkinCount()
	{
		DataMgr data = DataMgr.Instance;
		int skinCount = 0;
		for (int i = 0; i < data.GetIAPCount(); i++)
			if (i != data.GetRemoveAdsShopIdx())
				skinCount++;
		return skinCount;
	}

	static GameObject MenuControl<T>(GameObject go, MonoBehaviour target, string method) where T : Selectable
	{
		MenuValueChanged relay = go.AddComponent<MenuValueChanged>();
		relay._control = go.AddComponent<T>();
		relay._target = target;
		relay._method = method;
		return go;
	}

	static ModeMedalCtrl MenuMedal(Component parent, string name, IconListCtrl icons)
	{
		ModeMedalCtrl medal = Child(parent, name).AddComponent<ModeMedalCtrl>();
		medal._iconArrPrefab = icons.gameObject;
		return medal;
	}

	static void BuildMainMenu()
	{
		DataMgr data = DataMgr.Instance;

		MainMenuMgr mgr = Root<MainMenuMgr>("MainMenu");

		// 공유 아이콘 목록: 메달(랭크별 하나), 스킬 아이콘(스킬 레벨별 하나 + 선택 레벨 표시 하나)
		IconListCtrl medalIcons = Root<IconListCtrl>("MedalIconList");
		medalIcons._iconSpiriteArr = new Sprite[Mathf.Max(data.GetDefenceRankCount(), data.GetStoryRankCount())];

		SkillIconSpriteList skillIcons = Root<SkillIconSpriteList>("SkillIconSpriteList");
		Sprite[][] skillArr = new Sprite[(int)InGameMgr.SkillType.EndIdx][];
		for (int i = 0; i < skillArr.Length; i++)
			skillArr[i] = new Sprite[(i < data.GetSkillInfoDataLength() ? data.GetSkillInfoDataLenthWithSkillType(i) : 0) + 1];
		skillIcons._iconSpriteArr_DetailedAngle = skillArr[(int)InGameMgr.SkillType.DetailedAngle];
		skillIcons._iconSpriteArr_Penetrate = skillArr[(int)InGameMgr.SkillType.Penetrate];
		skillIcons._iconSpriteArr_Concentrate = skillArr[(int)InGameMgr.SkillType.Concentrate];
		skillIcons._iconSpriteArr_MultiShot = skillArr[(int)InGameMgr.SkillType.MultiShot];
		skillIcons._iconSpriteArr_BentShot = skillArr[(int)InGameMgr.SkillType.BentShot];

		// 3D 캐릭터: 스킨마다 프리팹 하나 (IAP 표의 줄 = 스킨, 광고 제거 줄 제외), 템플릿 캐릭터, 터치 패널
		int skinCount = SkinCount();
		GameObject skinListPrefab = Engine.Prefab("MenuPCSkinListMgr");
		PCSkinListMgr skinList = skinListPrefab.AddComponent<PCSkinListMgr>();
		skinList._mainMenuPCPrefabs = new GameObject[skinCount];
		for (int i = 0; i < skinCount; i++)
			skinList._mainMenuPCPrefabs[i] = MenuHero(Engine.Prefab("MainMenuPC_" + i));

		GameObject basePC = MenuHero(new GameObject("MainMenuPC"));
		basePC.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

		MainMenuPCTouchPanel touchPanel = Root<MainMenuPCTouchPanel>("PCTouchPanel");
		MenuRect(touchPanel.gameObject, 640f, 460f, 1280f, 520f);
		touchPanel._pcObject = basePC;

		GameObject hero = new GameObject("MainMenuHero");
		PCListCtrl pcList = hero.AddComponent<PCListCtrl>();
		pcList._basePCObject = basePC;
		pcList._pcTouchPanel = touchPanel.gameObject;
		pcList._pcSkinListMgrPrefab = skinListPrefab;
		pcList._pcListCenter = new GameObject("PCListCenter");
		pcList._pcListCenter.transform.SetParent(hero.transform, false);
		mgr._mainMenuHero = hero;
		mgr._pcObject = basePC;

		// 스토리 레벨 선택: 첫 버튼은 씬에, 나머지는 프리팹에서
		LevelButtonScrollPanel levelPanel = Root<LevelButtonScrollPanel>("LevelButtonScrollPanel");
		MenuRect(levelPanel.gameObject, 640f, 120f, 1280f, 200f);
		levelPanel._scrollRectObject = MenuRect(Child(levelPanel, "Content"), 640f, 120f, 1280f, 200f);
		levelPanel._buttonWGap = 50f;
		levelPanel._firstButton = MenuLevelButton(MenuRect(Child(levelPanel._scrollRectObject.transform, "LevelButton"), 640f, 120f, 150f, 150f)).gameObject;
		levelPanel._buttonPrefab = MenuLevelButton(MenuPrefab("MenuLevelButton", 150f, 150f)).gameObject;

		// 스킬 페이지
		SkillPageCtrl skillPage = Child(mgr, "_skillPopup").AddComponent<SkillPageCtrl>();
		skillPage._viewport = MenuRect(Child(skillPage, "_viewport"), 640f, 360f, 600f, 600f);
		skillPage._content = MenuRect(Child(skillPage._viewport.transform, "_content"), 640f, 360f, 600f, 600f);
		GameObject skillIconPrefab = MenuPrefab("MenuSkillPageIcon", 100f, 100f);
		SkillPageIconCtrl skillIcon = skillIconPrefab.AddComponent<SkillPageIconCtrl>();
		skillIcon._skillIconSpriteListPrefab = skillIcons.gameObject;
		skillIcon._selectToggle = MenuControl<Toggle>(Child(skillIcon, "_selectToggle"), skillIcon, "ChangeToggle");
		skillPage._skillIconPrefab = skillIconPrefab;
		GameObject levelNumberPrefab = MenuPrefab("MenuSkillLevelNumber", 60f, 60f);
		MenuNumber(levelNumberPrefab, "{0}");
		levelNumberPrefab.AddComponent<SkillLevelNumberCtrl>();
		skillPage._skillOpenLevelNumberPrfab = levelNumberPrefab;
		GameObject levelLinePrefab = MenuPrefab("MenuSkillLevelLine", 10f, 100f);
		levelLinePrefab.AddComponent<SkillLevelLineCtrl>();
		skillPage._skillOpenLevelLinePrefab = levelLinePrefab;
		mgr._skillPopup = skillPage.gameObject;

		// 리플레이 목록: (MaxLevel+1)*2 개의 ReplayButton
		GameObject replayPopup = Child(mgr, "_replayListPopup");
		GameObject replayButton = MenuPrefab("MenuReplayButton", 500f, 100f);
		replayButton.AddComponent<ReplayButton>();
		MenuScrollList(replayPopup, MenuRect(Child(replayPopup.transform, "ScrollRect"), 640f, 360f, 500f, 500f), replayButton, 10);
		mgr._replayListPopup = replayPopup;

		// 랭크 목록 (수비, 스토리): 랭크 0(메달 없음)을 뺀 줄마다 하나
		mgr._defenceRankListPopup = MenuRankList(mgr, "_defenceRankListPopup", InGameMgr.InGameMode.Defence, data.GetDefenceRankCount() - 1, medalIcons);
		mgr._storyRankListPopup = MenuRankList(mgr, "_storyRankListPopup", InGameMgr.InGameMode.Story, data.GetStoryRankCount() - 1, medalIcons);

		// 메뉴(옵션) 팝업: 언어 선택 버튼과 그 목록, 다국어 문구
		GameObject menuPopup = Child(mgr, "_menuPopup", false);
		mgr._menuPopup = menuPopup;
		GameObject langButton = Child(menuPopup.transform, "_selectLanguageButton");
		GameObject langPopup = MenuRect(Child(langButton.transform, "_selectPopup"), 640f, 360f, 300f, 200f);
		langPopup.AddComponent<UIMovingCtrl>();
		GameObject langNameButton = MenuPrefab("MenuLanguageNameButton", 300f, 80f);
		langNameButton.AddComponent<LanguageNameButtonCtrl>();
		MenuScrollList(langButton, langPopup, langNameButton, 10);
		langButton.AddComponent<SelectLanguageButtonCtrl>()._selectPopup = langPopup;
		mgr._selectLanguageButton = langButton;
		mgr._restorePurchasesText = MenuLangText(menuPopup, "_restorePurchasesText", 30036);
		mgr._restoreDataText = MenuLangText(menuPopup, "_restoreDataText", 30037);

		mgr._joystickSensitivityObject = MenuControl<Slider>(Child(menuPopup.transform, "_joystickSensitivityObject"), mgr, "OnClickJoystickSensitivity");
		mgr._joystickSizeSliderObjet = MenuControl<Slider>(Child(menuPopup.transform, "_joystickSizeSliderObjet"), mgr, "OnClickJoystickSize");
		mgr._joystickSensitivityNumber = MenuNumber(Child(menuPopup.transform, "_joystickSensitivityNumber"), "{0}.{1:00}");
		mgr._storyModeStarNumber = MenuNumber(Child(mgr, "_storyModeStarNumber"), "{0}/{1}");

		// 구글 플레이 버튼 둘: 트로피 버튼 옆에서 미끄러져 나온다 (x 0 = 들어간 자리)
		mgr._leaderBoardButton = Child(mgr, "_leaderBoardButton");
		mgr._leaderBoardButton.transform.localPosition = new Vector3(120f, 0f, 0f);
		mgr._achievementButton = Child(mgr, "_achievementButton");
		mgr._achievementButton.transform.localPosition = new Vector3(240f, 0f, 0f);

		// 메달과 진행 정보 패널
		mgr._defenceMedal = MenuMedal(mgr, "_defenceMedal", medalIcons).gameObject;
		mgr._storyMedal = MenuMedal(mgr, "_storyMedal", medalIcons).gameObject;
		GamePlayInfoCtrl info = Child(mgr, "_gamePlayInfoCtrlObject").AddComponent<GamePlayInfoCtrl>();
		info._skillIconListPrefab = skillIcons.gameObject;
		info._defenceNextMedal = MenuMedal(info, "_defenceNextMedal", medalIcons).gameObject;
		info._storyNextMedal = MenuMedal(info, "_storyNextMedal", medalIcons).gameObject;
		// 최고 메달 문구는 각 모드의 메달 패널 안에 있다
		info._defenceNextMedalCenter = Child(info, "_defenceNextMedalCenter");
		info._defenceHighestMedalText = MenuLangText(info._defenceNextMedalCenter, "_defenceHighestMedalText", 30018);
		info._storyMedalInfo = Child(info, "_storyMedalInfo");
		info._storyHighestMedalText = MenuLangText(info._storyMedalInfo, "_storyHighestMedalText", 30018);
		mgr._gamePlayInfoCtrlObject = info.gameObject;
	}

	static GameObject MenuRankList(MainMenuMgr mgr, string name, InGameMgr.InGameMode mode, int rows, IconListCtrl icons)
	{
		GameObject popup = Child(mgr, name, false);
		GameObject rankIcon = MenuPrefab("MenuRankIcon_" + mode, 400f, 80f);
		ModeRankListIconCtrl row = rankIcon.AddComponent<ModeRankListIconCtrl>();
		row._modeType = mode;
		row._rankIconListPrefab = icons.gameObject;
		ButtonScrollAreaMgr list = MenuScrollList(popup, MenuRect(Child(popup.transform, "ScrollRect"), 640f, 360f, 400f, 400f), rankIcon, 10);
		list._buttonTotalCount = rows;
		return popup;
	}

	static GameObject MenuLangText(GameObject parent, string name, int key)
	{
		GameObject go = Child(parent.transform, name);
		go.AddComponent<Text>();
		go.AddComponent<MutilLangText>()._textKey = key;
		return go;
	}

	// Story level scenes (one per row of the level table, named by its sceneName column) and scEnding.
	// The builders below are shared: defence/target, NPC layouts, replays and the tutorial reuse them.
	//   BuildInGameCore(mode)  camera, light, ground, player, empty _npcGroup, InGameMgr (mode, in-game skin list), InGameUIMgr; returns InGameMgr
	//   BuildPlayer(hide, fire) "Player" (PlayerCtrl, Animator with the PlayerState_* graph, bow, arrow prefab) under "PC"
	//   BuildNPC(group, name, position, yAngle)  a standing NPC (NPCCtrl, Animator, NavMeshAgent, collider + relay, sight)
	//   AddLevelLayout(level, npcGroup)  per-level layouts: called after the two default NPCs are placed
	// 플레이어는 원점에서 +z 를 바라보고, NPC 는 그 앞 일직선에 선다
	public static readonly Vector3 PlayerHidePosition = new Vector3(0f, 0f, 0f);
	public static readonly Vector3 PlayerFirePosition = new Vector3(0f, 0f, 1.5f);
	public static readonly Vector3[] DefaultNPCPositions = { new Vector3(0f, 0f, 8f), new Vector3(0f, 0f, 12f) };

	static void RegisterLevels()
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

	static void RegisterEnding()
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

		PlayerCtrl player = BuildPlayer(PlayerHidePosition, PlayerFirePosition);

		InGameMgr mgr = new GameObject("InGameMgr").AddComponent<InGameMgr>();
		mgr._eInGameMode = mode;
		// 스킨마다 게임 속 플레이어 하나 (고른 스킨이 0 이 아니면 씬의 Player 대신 생성된다)
		PCSkinListMgr skinList = Engine.Prefab("InGamePCSkinListMgr").AddComponent<PCSkinListMgr>();
		skinList._inGamePCPrefabs = new GameObject[SkinCount()];
		for (int i = 0; i < skinList._inGamePCPrefabs.Length; i++)
			skinList._inGamePCPrefabs[i] = BuildPlayerBody(Engine.Prefab("InGamePC_" + i), player._arrow).gameObject;
		mgr._playerSkinList = skinList.gameObject;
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
		// 옵션 하위 팝업은 닫힌 채로 (옵션 버튼이 열며 설정을 맞춘다)
		ui._optionSubPopup = Child(ui, "_optionSubPopup", false);
		ui._optionSubPopup.AddComponent<UIMovingCtrl>();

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
		PlayerCtrl pc = BuildPlayerBody(Obj("Player", pcRoot, hidePosition), BuildArrowPrefab());
		pc._hidePosition = Obj("_hidePosition", pcRoot, hidePosition);
		pc._firePosition = Obj("_firePosition", pcRoot, firePosition);
		pc._outPosition = Obj("_outPosition", pcRoot, hidePosition + (hidePosition - firePosition).normalized * 5f);
		return pc;
	}

	// 플레이어 몸: 충돌체, 길찾기, 애니메이터, PlayerCtrl 과 손, 활, 궤적 (스킨마다의 플레이어도 이렇게 만든다)
	static PlayerCtrl BuildPlayerBody(GameObject player, GameObject arrow)
	{
		player.tag = "Player";
		BoxCollider body = player.AddComponent<BoxCollider>();
		body.size = new Vector3(0.6f, 1.8f, 0.6f);
		body.center = new Vector3(0f, 0.9f, 0f);
		player.AddComponent<NavMeshAgent>();
		BuildPlayerAnimator(player.AddComponent<Animator>());

		PlayerCtrl pc = player.AddComponent<PlayerCtrl>();
		pc._shotPoint = Obj("_shotPoint", player, new Vector3(0f, 1.3f, 0.6f));
		pc._trajectoryLine = Obj("_trajectoryLine", pc._shotPoint, Vector3.zero);
		pc._trajectoryLine.AddComponent<LineRenderer>().positionCount = 30;
		pc._rightHand = Obj("_rightHand", player, new Vector3(0.2f, 1.3f, 0.1f));
		pc._inHandBow = Obj("_inHandBow", player, new Vector3(-0.2f, 1.3f, 0.5f));
		pc._inHandBow.AddComponent<BowCtrl>();
		pc._inBoxArrows = new GameObject[5];
		pc._arrow = arrow;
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

	// NPC layouts per story level: each kind of NPC stands where its behaviour comes into play. BuildLevel has placed
	// NPC_0 at (0,0,8) and NPC_1 at (0,0,12) (sleeping, on the player's straight line); a layout turns them into its kinds
	// and adds others.
	//   1 a patrolling NPC with sight (NPC_0, between (-3,0,7) and (3,0,7)); it sees the player from the east end
	//   2 sleeping hearing NPCs around NPC_0: NPC_1 Go, NPC_2 (3,0,10) StopAndSee, NPC_3 (-3,0,10) Stop
	//   3 NPC_0 is big, facing the player, with a HornCtrl on its look-type effect
	//   4 NPC_0 explodes when killed; NPC_2 (-2,0,9) and NPC_3 (2,0,9) stand in its range, NPC_1 outside at (4,0,10)
	//   5 NPC_1 is a leader that resurrects; NPC_0, its follower, stands at (-3,0,8)
	//   6 the wife at (0,0,3); NPC_1 chases her from the start
	static void AddLevelLayout(int level, GameObject npcGroup)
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

	// Defence mode (scDefence_2) and target range (scTarget_1): the shared in-game core plus the mode's manager.
	//   scDefence_2: DefenceMgr with one mob prefab per DefenceMgr.DefenceMobType, three spawn points ahead of the player
	//                and a way point per spawn point between it and the player; the pooled explosion effect.
	//   scTarget_1:  TargetRangeMgr and three TargetBoardCtrl boards (each with its broken-paper decal) facing the player.
	static readonly Vector3[] DefenceSpawnPoints = { new Vector3(-8f, 0f, 24f), new Vector3(0f, 0f, 26f), new Vector3(8f, 0f, 24f) };
	static readonly Vector3[] DefenceWayPoints = { new Vector3(-2f, 0f, 10f), new Vector3(0f, 0f, 12f), new Vector3(2f, 0f, 10f) };
	public static readonly Vector3[] TargetBoardPositions = { new Vector3(0f, 1.3f, 10f), new Vector3(-3f, 1.3f, 15f), new Vector3(3f, 1.3f, 20f) };

	static void RegisterModes()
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
