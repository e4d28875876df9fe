// Scene stand-ins for the main menu (scMainMenu) and the cartoon scene (scCartoon): the objects the menu's scripts
// sit on, the prefabs they instantiate, the arrays they index and the objects two scripts share. The rest comes
// from the engine's placeholder rule.
using System.Reflection;
using UnityEngine;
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

public static partial class Scenes
{
	static partial void RegisterMainMenu()
	{
		Engine.RegisterScene("scMainMenu", BuildMainMenu);
	}

	static partial void RegisterCartoon()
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
		scrollRect.AddComponent<MyScrollRect>();
		list._scrollRect = scrollRect;
		RectTransform srt = scrollRect.GetComponent<RectTransform>();
		list._contentView = MenuRect(Child(scrollRect.transform, "Content"), srt.position.x, srt.position.y, srt.sizeDelta.x, srt.sizeDelta.y);
		return list;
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
		Sprite[][] skillArr = new Sprite[5][];
		for (int i = 0; i < skillArr.Length; i++)
			skillArr[i] = new Sprite[(i < data.GetSkillInfoDataLength() ? data.GetSkillInfoDataLenthWithSkillType(i) : 0) + 1];
		skillIcons._iconSpriteArr_DetailedAngle = skillArr[(int)InGameMgr.SkillType.DetailedAngle];
		skillIcons._iconSpriteArr_Penetrate = skillArr[(int)InGameMgr.SkillType.Penetrate];
		skillIcons._iconSpriteArr_Concentrate = skillArr[(int)InGameMgr.SkillType.Concentrate];
		skillIcons._iconSpriteArr_MultiShot = skillArr[(int)InGameMgr.SkillType.MultiShot];
		skillIcons._iconSpriteArr_BentShot = skillArr[(int)InGameMgr.SkillType.BentShot];

		// 3D 캐릭터: 스킨마다 프리팹 하나 (IAP 표의 줄 = 스킨, 광고 제거 줄 제외), 템플릿 캐릭터, 터치 패널
		int skinCount = 0;
		for (int i = 0; i < data.GetIAPCount(); i++)
			if (i != data.GetRemoveAdsShopIdx())
				skinCount++;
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
}
