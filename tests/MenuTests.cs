/*
 * Drives the main menu through scripted host commands (waits, clicks on Type.Method targets,
 * drags, touches, key presses and stick moves) and checks both live components and DataMgr state.
 * Each job first reaches the menu with ToMenu on a first run. Most then change progress through
 * DataMgr, save it, and call RestartToMenu so the rebuilt menu reads the saved data back.
 * ToMenuWith swaps in a changed menu scene for cases the normal data cannot reach. Expected texts
 * are built with Str from the localized table, so they follow the selected language. Run returns
 * the host's output, which the asserts search for scene loads, logs and shown texts.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Main menu jobs, each from the host's start: title -> (first run: blood popup -> cartoon) -> scMainMenu.
public class MenuTests : GameTest
{
	// First run: title, blood colour popup, cartoon, then the menu.
	protected string ToMenu()
	{
		// Each click calls the named method on an active instance, and the waits let time pass
		// between steps. The whole output of the sequence is returned, so callers can look in it
		// for scene loads.
		return Run("wait 2", "click TitleMgr.OnTouchScreen", "wait 1", "click TitleMgr.OnClickBloodEffectClose", "wait 4",
			"click CartoonCtrl.OnCheck", "wait 3");
	}

	// Later runs: the title goes straight to the menu.
	protected string RestartToMenu()
	{
		// This only fits after a first run has passed the blood colour popup and the cartoon. The
		// restart keeps what was saved so far, and the read-back checks in the jobs depend on
		// that.
		return Restart("wait 2", "click TitleMgr.OnTouchScreen", "wait 4");
	}

	// First run to the menu, with the menu scene changed after the host builds it and before its scripts wake.
	protected string ToMenuWith(Action change)
	{
		// The empty Run comes before the registration, so the replacement builder is in place
		// before ToMenu's commands load scMainMenu.
		Run();
		// BuildMainMenu is private and static, so it is fetched by reflection. If it cannot be
		// found, build is null and the Invoke inside the scene builder throws when the menu loads.
		MethodInfo build = typeof(Scenes).GetMethod("BuildMainMenu", BindingFlags.NonPublic | BindingFlags.Static);
		// change runs after the normal build, so it can reach the freshly built objects through
		// Engine.FindActive, as both callers do.
		Engine.RegisterScene("scMainMenu", () => { build.Invoke(null, null); change(); });
		return ToMenu();
	}

	// Progress as if levels 0..last had been cleared (arrows and seconds give the stars), saved to GD.dat.
	protected static void ClearLevels(int last, int useArrow = 3, float seconds = 10f)
	{
		// The bound is inclusive: ClearLevels(8) records nine levels, 0 through 8. A negative last
		// records none but still runs CheckSkillLevel.
		for (int i = 0; i <= last; i++)
		{
			Data.SetClearLevelData(i, useArrow, seconds);
			// Saving after each level keeps the file in step with every clear; the jobs then
			// restart to make the menu show it.
			Data.SaveCompleteLevel(i);
		}
		// This runs once after the loop, so skill levels take all the levels just cleared into
		// account.
		Data.CheckSkillLevel();   // 깬 뒤에 InGameMgr가 하듯이
	}

	/// <summary>
	/// Both properties read the singleton on every access, so after a restart they return the new
	/// instances rather than ones held from before.
	/// </summary>
	protected static DataMgr Data => DataMgr.Instance;
	protected static MainMenuMgr Menu => MainMenuMgr.instance;

	/// <summary>
	/// Looks the key up in the current language and fills its placeholders with args, so an
	/// expected text changes with the language choice. A placeholder without a matching argument
	/// makes string.Format throw a FormatException.
	/// </summary>
	protected static string Str(int key, params object[] args)
	{
		return string.Format(Data._multiLangMgr.GetString(key), args);
	}

	/// <summary>
	/// Takes the nth active component in the order FindActive yields them. First throws an
	/// InvalidOperationException when fewer than n+1 are active.
	/// </summary>
	protected static T Active<T>(int n = 0) where T : Component
	{
		return Engine.FindActive<T>().Skip(n).First();
	}

	/// <summary>
	/// Expects a Text component on go; without one, reading text fails.
	/// </summary>
	protected static string TextOf(GameObject go)
	{
		return go.GetComponent<Text>().text;
	}

	[Fact]
	public void Job1_LevelList_FocusesThenStartsUnlockedLevel_LockedDoesNothing()
	{
		ToMenu();
		LevelButtonScrollPanel panel = Active<LevelButtonScrollPanel>();
		MainMenuLevelButton level1 = Active<MainMenuLevelButton>(1);
		// Level numbers start at 0, so the button at index 1 is level 1, which is still locked on
		// a fresh first run.
		Assert.Equal(1, level1.GetLevelNumber());
		Assert.True(level1._lockIcon.enabled);

		// Clicking the locked button twice only moves the focus to it, and no "scene " line
		// appears. An unlocked level would start on the second click.
		string o = Run("click MainMenuLevelButton#1.OnClickButton", "wait 1", "click MainMenuLevelButton#1.OnClickButton", "wait 2");
		Assert.Equal(1, panel.GetFocusedLevel());
		Assert.DoesNotContain("scene ", o);

		Run("drag 500 100 900 100 0.5", "wait 2");   // 왼쪽 끝 너머로 끌면 레벨 0으로 돌아온다
		Assert.Equal(0, panel.GetFocusedLevel());
		o = Run("click MainMenuLevelButton#0.OnClickButton", "wait 2");
		// Level 0 loads scStage_1, so stage scene names count from 1 while level numbers count
		// from 0.
		Assert.Contains("scene scStage_1", o);
	}

	[Fact]
	public void Job1_LevelList_WiderThanAllLevels_HoldsEveryLevel()
	{
		// Widening the scroll area to 2400 before the menu wakes makes it wider than the whole row
		// of buttons. The list must still lay out without an exception and hold exactly one button
		// for each level from 0 to GetMaxLevel.
		string o = ToMenuWith(() => Engine.FindActive<LevelButtonScrollPanel>().First()._scrollRectObject.GetComponent<RectTransform>().sizeDelta = new Vector2(2400f, 200f));
		Assert.DoesNotContain("exception", o);
		Assert.Equal(Enumerable.Range(0, Data.GetMaxLevel() + 1),
			Engine.FindActive<MainMenuLevelButton>().Select(b => b.GetLevelNumber()).OrderBy(l => l));
	}

	[Fact]
	public void Job2_SkillPage_ChoiceClearsOthersOnItsLine_ShowsItsText_SavedAndPlayed()
	{
		ToMenu();
		ClearLevels(8);
		// Clearing levels 0..8 opens both choice lines. Since no skill has been picked yet, the
		// menu shows the new-choice arrow after the restart.
		RestartToMenu();
		Assert.True(Menu._newSelectSkillArrow.activeSelf);

		Run("click MainMenuMgr.OnClickSkillPageOpenButton", "wait 1");
		// 선택 토글: 레벨 6 줄 (관통 #0, 멀티샷 #2), 레벨 8 줄 (집중 #1, 멀티샷 #3); 고른 레벨의 설명이 뜬다
		Toggle penetrate = Active<Toggle>(0), multiShot = Active<Toggle>(2);
		// Each "show" dump after a toggle is searched for that skill's formatted description, so a
		// choice must both set the toggle and swap the text.
		Assert.Contains(Str(20006, 3, 1), Run("click Toggle#0.set_isOn true", "wait 0.2", "show"));
		Assert.True(Data.IsSelectedSkill((int)InGameMgr.SkillType.Penetrate, 6));
		Assert.Contains(Str(20004, 4), Run("click Toggle#2.set_isOn true", "wait 0.2", "show"));
		// Turning on #2 turns #0 off, both in the toggle and in the saved choice, because only one
		// skill per line may be chosen.
		Assert.False(penetrate.isOn);
		Assert.False(Data.IsSelectedSkill((int)InGameMgr.SkillType.Penetrate, 6));
		Assert.True(Data.IsSelectedSkill((int)InGameMgr.SkillType.MultiShot, 6));
		Assert.Contains(Str(20002, 9, 20), Run("click Toggle#1.set_isOn true", "wait 0.2", "show"));
		Assert.Contains(Str(20004, 6), Run("click Toggle#3.set_isOn true", "wait 0.2", "show"));
		Run("click Toggle#0.set_isOn true", "wait 0.2");   // 다시 바꿔도 된다
		Assert.False(multiShot.isOn);
		Assert.True(Data.IsSelectedSkill((int)InGameMgr.SkillType.Penetrate, 6));

		// Closing the page clears the arrow and writes PD.dat. The choice then survives
		// RestartToMenu and gives Penetrate skill level 1.
		Run("click MainMenuMgr.OnClickSkillPageCloseButton", "wait 1");
		Assert.False(Menu._newSelectSkillArrow.activeSelf);
		Assert.True(File.Exists(Path.Combine(DataDir, "persistent", "PD.dat")));
		RestartToMenu();
		Assert.True(Data.IsSelectedSkill((int)InGameMgr.SkillType.Penetrate, 6));
		Assert.Equal(1, Data.GetSkillLevel(InGameMgr.SkillType.Penetrate));
		// 멀티샷은 레벨 3 과 8 의 두 단계: 한 발에 화살 1 + 4
		Run("click MainMenuMgr.GoInGame 9 false New", "wait 3", "stick 0 -0.5", "wait 0.1", "stick 0 -1", "wait 1.2", "stick up", "wait 0.1");
		Assert.Equal(5, Engine.FindActive<ArrowCtrl>().Count());
	}

	[Fact]
	public void Job3_SkinShop_RotatesRing_ShowsNameAndPrice_SelectsOwnedSkin()
	{
		ToMenu();
		// The skin is marked open and saved before the restart, so the shop builds its ring with
		// skin 2 already owned.
		Data.AddSkinOpen(2);   // 예전에 얻은 스킨
		Data.SavePlayerData();
		RestartToMenu();

		// The shop opens on the selected skin 0, showing its name and the selected label. Each
		// right click turns one step: first to unowned skin 1 with its buy button and price, then
		// to owned skin 2 with a select button instead.
		Run("click MainMenuMgr.OnClickSkinShopButton", "wait 1");
		Assert.Equal(Data.GetSkinName(0), TextOf(Menu._skinShopTitleText));
		Assert.True(Menu._skinSelectedText.activeSelf);
		Run("click MainMenuMgr.OnClickSkinRightButton", "wait 1");
		Assert.Equal(Data.GetSkinName(1), TextOf(Menu._skinShopTitleText));
		Assert.True(Menu._skinBuyButton.activeSelf);
		Assert.Equal(Data.GetSkinPrice(1), TextOf(Menu._skinBuyText));
		Run("click MainMenuMgr.OnClickSkinRightButton", "wait 1");
		Assert.Equal(Data.GetSkinName(2), TextOf(Menu._skinShopTitleText));
		Assert.True(Menu._skinSelectButton.activeSelf);
		Assert.True(Menu._skinSelectText.activeSelf);

		Run("click MainMenuMgr.OnClickSkinSelectButton", "wait 0.2");
		Assert.True(Menu._skinSelectedText.activeSelf);
		// A second click on the shop button closes the shop. After the restart the choice is read
		// back, and a single menu hero is spawned from skin 2's prefab; its instance name carries
		// Unity's "(Clone)" suffix.
		Run("click MainMenuMgr.OnClickSkinShopButton", "wait 2");
		RestartToMenu();
		Assert.Equal(2, Data.GetSelectedSkin());
		MainMenuPCCtrl[] shown = Engine.FindActive<MainMenuPCCtrl>().ToArray();
		Assert.Single(shown);
		Assert.Equal("MainMenuPC_2(Clone)", shown[0].name);
	}

	[Fact]
	public void Job3_SkinShop_TwoSkins_RingTurnsBetweenThem()
	{
		string o = ToMenuWith(() =>
		{
			// Keeps only the first two menu hero prefabs before the menu wakes, so the ring has
			// two entries. It must spawn skin 0, and one right turn must land on index 1 without
			// an exception.
			PCSkinListMgr skins = Engine.FindActive<PCListCtrl>().First()._pcSkinListMgrPrefab.GetComponent<PCSkinListMgr>();
			skins._mainMenuPCPrefabs = skins._mainMenuPCPrefabs.Take(2).ToArray();
		});
		Assert.DoesNotContain("exception", o);
		Assert.Equal("MainMenuPC_0(Clone)", Active<MainMenuPCCtrl>().name);
		o = Run("click MainMenuMgr.OnClickSkinShopButton", "wait 1", "click MainMenuMgr.OnClickSkinRightButton", "wait 1");
		Assert.DoesNotContain("exception", o);
		Assert.Equal(1, Active<PCListCtrl>().GetTargetIdx());
		Assert.Equal(Data.GetSkinName(1), TextOf(Menu._skinShopTitleText));
	}

	[Fact]
	public void Job4_BuySkin_RemoveAds_Restore_AllUnpaid()
	{
		ToMenu();
		Run("click MainMenuMgr.OnClickSkinShopButton", "wait 1", "click MainMenuMgr.OnClickSkinRightButton", "wait 1");
		// Called directly instead of through Run, so the connecting circle can be checked before
		// any time passes. Half a second later the result popup reports the unpaid purchase, and
		// the skin stays locked.
		Menu.OnClickSkinBuyButton();   // 버튼을 누른 그 순간: 연결 중 표시
		Assert.True(Menu._connectingCircle.activeSelf);
		Run("wait 0.5");
		Assert.True(Menu._purchaseResutlPopup.activeSelf);
		Assert.Equal(Str(30032, Data.GetSkinName(1), "not paid"), TextOf(Menu._purchaseResultPopupText));
		Assert.False(Data.GetSkinOpen(1));
		Assert.True(Menu._skinBuyButton.activeSelf);
		Run("click MainMenuMgr.CloseSubPopup", "wait 1");
		Assert.False(Menu._subPopupPanel.activeSelf);
		Run("click MainMenuMgr.OnClickSkinShopButton", "wait 2");

		Run("click MainMenuMgr.OnClickRemoveAdsButton", "wait 0.5");
		// The remove-ads item takes its name from the skin name table at GetRemoveAdsShopIdx. Ads
		// stay on, and the no-ads button is still shown.
		Assert.Equal(Str(30032, Data.GetSkinName(Data.GetRemoveAdsShopIdx()), "not paid"), TextOf(Menu._purchaseResultPopupText));
		Assert.False(Data.NoAds());
		Assert.True(Menu._noAdsButton.activeSelf);
		Run("click MainMenuMgr.CloseSubPopup", "wait 1");

		// Restore gives its own message. After the restart, neither skin 1 nor the ad removal has
		// been granted.
		Run("click MainMenuMgr.OnClickMenuButton", "wait 1", "click MainMenuMgr.OnClickRestorePurchaseButton", "wait 0.5");
		Assert.Equal(Str(30033), TextOf(Menu._purchaseResultPopupText));
		RestartToMenu();
		Assert.False(Data.GetSkinOpen(1));
		Assert.True(Menu._noAdsButton.activeSelf);
	}

	[Fact]
	public void Job5_Settings_SavedToNOD_ReadBackAfterRestart()
	{
		ToMenu();
		// The starting flags are recorded so the check holds whatever the defaults are. Each
		// button flips its flag, and the restart must read back the flipped value.
		bool bgm = Data.GetBGMFlag(), fx = Data.GetFXFlag(), shadow = Data.GetShadowFlag(), blood = Data.GetBloodEffectFlag();
		Run("click MainMenuMgr.OnClickMenuButton", "wait 1",
			"click MainMenuMgr.OnClickBGMButton", "click MainMenuMgr.OnClickFXButton", "click MainMenuMgr.OnClickShadowButton",
			"click MainMenuMgr.OnClickBloodTypeButton",
			"click Slider#0.set_value 1", "click Slider#1.set_value 0");
		// With slider #0 at 1 the sensitivity reads "1.00", and with slider #1 at 0 the joystick
		// image is scaled to 0.5. So the scale slider's low end is 0.5, not 0.
		Assert.Equal("1.00", TextOf(Menu._joystickSensitivityNumber));
		Assert.Equal(Vector3.one * 0.5f, Menu._joystickImage.transform.localScale);
		Assert.Equal(!bgm, Menu._bgmOnImage.activeSelf);
		Run("click MainMenuMgr.OnClickCloseAreaButton", "wait 1");
		// The settings file is written when the panel closes, and the values read after the
		// restart come from it.
		Assert.True(File.Exists(Path.Combine(DataDir, "persistent", "NOD.dat")));

		RestartToMenu();
		Assert.Equal(!bgm, Data.GetBGMFlag());
		Assert.Equal(!fx, Data.GetFXFlag());
		Assert.Equal(!shadow, Data.GetShadowFlag());
		Assert.Equal(!blood, Data.GetBloodEffectFlag());
		Assert.Equal(1f, Data.GetJosystickSensitivity(), 3);
		Assert.Equal(0.5f, Data.GetJoystickScale(), 3);
	}

	[Fact]
	public void Job6_Language_English_SwitchesMenuAndInfoPanel_KeptAfterRestart()
	{
		ToMenu();
		// The dump shows the current choice and the opened list. On a fresh run the button names
		// Korean, and the list holds an English entry.
		string o = Run("click MainMenuMgr.OnClickMenuButton", "wait 1", "click SelectLanguageButtonCtrl.OnClick", "wait 1", "show");
		Assert.Contains("_selectLanguageButton/_nameObject: 한국어", o);
		Assert.Contains("_selectPopup/Content/MenuLanguageNameButton(Clone)/_nameObject: English", o);
		// Picking list entry #1 renames the button, closes the list and re-renders texts in other
		// panels, such as the defence info line and the restore-purchases label.
		o = Run("click LanguageNameButtonCtrl#1.OnClick", "wait 1", "show");
		Assert.Contains("_selectLanguageButton/_nameObject: English", o);
		Assert.DoesNotContain("MenuLanguageNameButton", o);   // 고르면 목록이 닫힌다
		Assert.Contains("_gamePlayInfoCtrlObject/_defenceModeActivateText: 5 levels until Defence mode opens", o);
		Assert.Contains("_restorePurchasesText: Restore purchases", o);

		o = RestartToMenu() + Run("show");
		Assert.Contains("_defenceModeActivateText: 5 levels until Defence mode opens", o);
		// The choice is stored as index 1 and applied again after the restart.
		Assert.Equal(1, Data._multiLangMgr.GetSelectedLanguageIdx());
	}

	[Fact]
	public void Job7_DefenceLocked_TargetRange_InfoPanel()
	{
		ToMenu();
		// On fresh data the info panel shows the defence unlock line with 5 and the next-skill
		// line with 1, and the defence mode carries a lock.
		Assert.Equal(Str(30022, 5), TextOf(Active<GamePlayInfoCtrl>()._defenceModeActivateText));
		Assert.Equal(Str(30021, 1), TextOf(Active<GamePlayInfoCtrl>()._storyNextSkillText));
		Assert.True(Menu._defenceModeLock.activeSelf);
		// With the mode locked, choosing it only opens the lock popup, and no scene loads.
		string o = Run("click MainMenuMgr.OnClickDefencePopupButton", "wait 1", "click MainMenuMgr.OnClickDefenceMode", "wait 1");
		Assert.True(Menu._defenceModeLockPopup.activeSelf);
		Assert.DoesNotContain("scene ", o);
		Run("click MainMenuMgr.OnClickCloseAreaButton", "wait 1");

		// Both clicks come in the same step, so the mode click lands before the popup has finished
		// opening and is ignored. After a two-second wait, a second click loads scTarget_1.
		o = Run("click MainMenuMgr.OnClickTargetRangePopupButton", "click MainMenuMgr.OnClickTargetRangeMode", "wait 2");
		Assert.DoesNotContain("scene ", o);   // 팝업이 다 열리기 전
		o = Run("click MainMenuMgr.OnClickTargetRangeMode", "wait 2");
		Assert.Contains("scene scTarget_1", o);
	}

	[Fact]
	public void Job7_DefenceOpen_RankLists_MedalChangeOnce()
	{
		ToMenu();
		// Clearing 0..4 opens defence mode. A best score of 1200 is saved as well, and the restart
		// lets the menu compare its rank with the last one it showed.
		ClearLevels(4);
		Data.SetDefenceLevelBestScore(0, 1200);
		Data.SaveCompleteLevel(-1);
		RestartToMenu();
		Assert.False(Menu._defenceModeLock.activeSelf);
		// 지난번에 본 랭크(0)와 달라서 메달 바뀜 효과를 보였다: 새 메달 그림이 랭크 2로 나타난 뒤 바탕 메달도 바뀐다
		ModeMedalCtrl medal = Menu._defenceMedal.GetComponent<ModeMedalCtrl>();
		Sprite rank2 = Active<IconListCtrl>().GetIconSprite(2);
		Assert.Same(rank2, medal._newIconImgObject.GetComponent<Image>().sprite);
		Assert.Same(rank2, medal._iconImgObject.GetComponent<Image>().sprite);
		Assert.Equal(2, Data.GetLastViewMainMenuDefenceRank());
		// 1200 is rank 2, so the next medal needs 2500 - 1200 = 1300 more points. The 2500
		// threshold is the same one the rule cases below map to rank 3.
		Assert.Equal(Str(30019, 2500 - 1200), TextOf(Active<GamePlayInfoCtrl>()._defenceNextMedalText));

		Run("click MainMenuMgr.OnClickDefenceRankList", "wait 1");
		ModeRankListIconCtrl[] rows = Engine.FindActive<ModeRankListIconCtrl>().ToArray();
		// There is one row per rank except one, so with ranks 0..3 there are three rows, and only
		// the middle row is enlarged to 1.2.
		Assert.Equal(Data.GetDefenceRankCount() - 1, rows.Length);
		Assert.Equal(new[] { 1f, 1.2f, 1f }, rows.Select(r => r.transform.localScale.x));
		Run("click MainMenuMgr.OnClickCloseAreaButton", "wait 1", "click MainMenuMgr.OnClickStoryRankList", "wait 1");
		// The story list is rebuilt with every row set to Story mode rather than left in defence
		// mode.
		Assert.All(Engine.FindActive<ModeRankListIconCtrl>(), r => Assert.Equal(InGameMgr.InGameMode.Story, r._modeType));
		Run("click MainMenuMgr.OnClickCloseAreaButton", "wait 1");

		string o = Run("click MainMenuMgr.OnClickDefencePopupButton", "wait 1", "click MainMenuMgr.OnClickDefenceMode", "wait 2");
		// Once open, choosing the mode loads scDefence_2 instead of the lock popup.
		Assert.Contains("scene scDefence_2", o);

		RestartToMenu();   // 이미 본 랭크: 효과 없음
		// After a restart with rank 2 already recorded as seen, the new-icon image holds none of
		// the rank sprites, so the change effect does not play twice.
		Assert.DoesNotContain(Menu._defenceMedal.GetComponent<ModeMedalCtrl>()._newIconImgObject.GetComponent<Image>().sprite,
			Active<IconListCtrl>()._iconSpiriteArr);
	}

	[Fact]
	public void Job7_HighestMedals_SayTheyAreTheHighest()
	{
		ToMenu();
		// One arrow and one second per level meets every star condition on all levels, and the
		// defence best is set to the top threshold. With both modes at their top rank, each panel
		// shows the highest-medal text in place of a next-medal line.
		ClearLevels(Data.GetMaxLevel(), 1, 1f);
		Data.SetDefenceLevelBestScore(0, Data.GetDefenceRankScore(Data.GetDefenceRankCount() - 1));
		Data.SaveCompleteLevel(-1);
		string show = RestartToMenu() + Run("show");
		Assert.Contains("_storyMedalInfo/_storyHighestMedalText: " + Str(30018), show);
		Assert.Contains("_defenceNextMedalCenter/_defenceHighestMedalText: " + Str(30018), show);
	}

	[Fact]
	public void Job7_AllStarsBelowTopStoryRank_ShowsTheNextMedal()
	{
		ToMenu();
		for (int i = 0; i <= Data.GetMaxLevel(); i++)   // just enough for three stars each: the score falls short of the top rank
			Data.SetClearLevelData(i, Data.GetStageStarConditionUseArrowCount(i), Data.GetStageStarConditionPlaySecond(i));
		Data.SaveCompleteLevel(Data.GetMaxLevel());
		RestartToMenu();
		int rank = Data.GetStoryRank();
		Assert.Equal(Data.GetStageStarMax(), Data.GetStageStarSum());
		Assert.True(rank < Data.GetStoryRankCount() - 1);
		GamePlayInfoCtrl info = Active<GamePlayInfoCtrl>();
		// The next-medal text is the gap from the total score to the next rank threshold, and the
		// medal shown is the next rank's icon.
		Assert.Equal(Str(30019, Data.GetStoryRankScore(rank + 1) - Data.GetTotalScore(0)), TextOf(info._storyNextMedalText));
		Assert.Same(Active<IconListCtrl>().GetIconSprite(rank + 1),
			info._storyNextMedal.GetComponent<ModeMedalCtrl>()._iconImgObject.GetComponent<Image>().sprite);
	}

	[Fact]
	public void Job8_GooglePlayBoards_NotSignedIn_Links_Credits()
	{
		ToMenu();
		// Without sign-in the leaderboard button stays shown, and the achievement call takes the
		// re-login path instead of showing the board, as the log lines tell.
		Run("click MainMenuMgr.OnClickLeaderBoard", "wait 0.5");
		Assert.True(Menu._leaderBoardButton.activeSelf);
		string o = Run("click MainMenuMgr.OnClickGPGSLeaderBoard", "click MainMenuMgr.OnClickGPGSAchievement", "wait 0.5");
		Assert.Contains("Show Achive re Login", o);
		Assert.DoesNotContain("Show Achive Call Show", o);

		Run("click MainMenuMgr.OnClickMenuButton", "wait 1");
		// Both buttons open a URL, which the host logs with an "open url:" prefix. The credit
		// panel then opens and closes.
		Assert.Contains("open url: https://homepage.example/", Run("click MainMenuMgr.OnClickHomePageButton"));
		Assert.Contains("open url: mailto:", Run("click MainMenuMgr.OnClickEmailButton"));
		Run("click MainMenuMgr.OnClickOpenCredit", "wait 1");
		Assert.True(Menu._creditPanel.activeSelf);
		Run("click MainMenuMgr.OnClickCloseCredit", "wait 1");
		Assert.False(Menu._creditPanel.activeSelf);
	}

	[Fact]
	public void Job9_MenuHero_DragRotates_TapDraws_AgainAfterTheDrawEnds()
	{
		ToMenu();
		MainMenuPCCtrl hero = Active<MainMenuPCCtrl>();
		float y0 = hero.GetPCYAngle();
		Run("drag 400 500 600 500 0.5", "wait 0.5");
		// A 200-pixel drag to the right turns the hero by 200 * 180 / 1280 = 28.125 degrees the
		// other way, wrapped into 0..360. From 0 that gives 331.875, checked to one decimal place.
		Assert.Equal(((y0 - 200f * 180f / 1280f) % 360f + 360f) % 360f, hero.GetPCYAngle(), 1);

		string o = Run("touch 900 500", "touch 900 500");
		Assert.Contains("now DrawTrue", o);   // 당기는 중에는 다시 당기지 않는다
		o = Run("wait 2", "touch 900 500");
		Assert.DoesNotContain("now DrawTrue", o);
	}

	[Fact]
	public void Job10_Cartoon_ExitPopup_ResetData()
	{
		ToMenu();
		// Opening the cartoon from the menu loads scCartoon, and OnCheck returns to scMainMenu.
		string o = Run("click MainMenuMgr.OnClickCartoon", "wait 2", "click CartoonCtrl.OnCheck", "wait 2");
		Assert.Contains("scene scCartoon", o);
		Assert.Contains("scene scMainMenu", o);

		// Escape opens the exit popup, and cancel closes it without quitting.
		Run("key Escape", "wait 1");
		Assert.True(Menu._ExitPopup.activeSelf);
		Run("click MainMenuMgr.OnClickExitCancel", "wait 1");
		Assert.False(Menu._ExitPopup.activeSelf);

		ClearLevels(3);
		Assert.Equal(3, Data.GetLastClearLevel());
		// Reset wipes progress and reloads the menu scene; -1 is the last clear level when nothing
		// is cleared.
		o = Run("click MainMenuMgr.OnClickResetDataButton", "wait 2");
		Assert.Contains("scene scMainMenu", o);
		Assert.Equal(-1, Data.GetLastClearLevel());

		// Confirming the exit makes the host log "quit".
		o = Run("key Escape", "wait 1", "click MainMenuMgr.OnClickExitOK");
		Assert.Contains("quit", o);
	}

	// ---- the rules the jobs rest on ----

	[Theory]
	[InlineData(0, 0)]
	[InlineData(299, 0)]
	[InlineData(300, 1)]
	[InlineData(1000, 2)]
	[InlineData(2500, 3)]
	public void Rule_DefenceRank_IsTheHighestThresholdReached(int score, int rank)
	{
		// Each case checks the rank rule directly and then through the menu. 299 is rank 0 and 300
		// is rank 1, so a threshold counts as reached at its exact value.
		ToMenu();
		Assert.Equal(rank, Data.GetDefenceRank(score));
		Data.SetDefenceLevelBestScore(0, score);
		Data.SaveCompleteLevel(-1);
		ClearLevels(4);   // 방어 모드 개방
		RestartToMenu();
		Assert.Equal(rank, Data.GetDefenceRank());
		GamePlayInfoCtrl info = Active<GamePlayInfoCtrl>();
		// A score of 0 leaves the activation text in place. A rank below the top shows the gap to
		// the next threshold, and the top rank shows the highest-medal text.
		if (score == 0)
			Assert.Equal(Str(30030), TextOf(info._defenceModeActivateText));
		else if (rank < Data.GetDefenceRankCount() - 1)
			Assert.Equal(Str(30019, Data.GetDefenceRankScore(rank + 1) - score), TextOf(info._defenceNextMedalText));
		else
			Assert.True(info._defenceHighestMedalText.activeSelf);
	}

	[Theory]
	[InlineData(2999, 0)]
	[InlineData(3000, 1)]
	[InlineData(8000, 2)]
	[InlineData(12000, 3)]
	public void Rule_StoryRank_IsTheHighestThresholdReached(int score, int rank)
	{
		// No menu is needed here: a short wait starts the host so DataMgr has its tables.
		// int.MaxValue must stop at the last rank rather than run past it.
		Run("wait 1");
		Assert.Equal(rank, Data.GetStoryRank(score));
		Assert.Equal(Data.GetStoryRankCount() - 1, Data.GetStoryRank(int.MaxValue));
	}

	[Fact]
	public void Rule_Stars_OnePerClearPlusArrowAndTime_SumShownOverMax()
	{
		ToMenu();
		Data.SetClearLevelData(0, 3, 10f);    // 화살 5개 이하, 30초 이하: 별 3
		Data.SetClearLevelData(1, 9, 100f);   // 조건 둘 다 못 맞춤: 별 1
		Data.SetClearLevelData(2, 7, 41f);    // 화살 7개 이하만: 별 2
		Data.SaveCompleteLevel(2);
		// Each level gets one star for clearing plus one for each condition met, so the three
		// levels add up to 6.
		Assert.Equal(new[] { 3, 1, 2 }, new[] { 0, 1, 2 }.Select(i => Data.GetStageStarCount(i)));
		Assert.Equal(6, Data.GetStageStarSum());
		Assert.Equal(3 * (Data.GetMaxLevel() + 1), Data.GetStageStarMax());

		RestartToMenu();
		// The menu shows the sum over the maximum: 6 out of 3 stars times 10 levels.
		Assert.Equal("6/30", TextOf(Menu._storyModeStarNumber));
		Assert.Equal(3, Active<MainMenuLevelButton>(0)._starArr.Count(star => star.activeSelf));

		ClearLevels(Data.GetMaxLevel(), 20, 200f);   // 모두 깼지만 별은 모자람
		RestartToMenu();
		int sum = Data.GetStageStarSum();
		// The percentage is truncated to an int. A sum of 10 would show 20 stars missing and 33
		// percent.
		Assert.Equal(Str(30020, 30 - sum, (int)(sum / 30f * 100)), TextOf(Active<GamePlayInfoCtrl>()._storyStarText));
	}

	[Fact]
	public void Rule_SkillOpenLevels_LinesOfTheSkillPage_ChoiceLevels()
	{
		ToMenu();
		int[] open = Enumerable.Range(0, Data.GetSkillOpenLevelListCount()).Select(i => Data.GetSkillOpenLevel(i)).ToArray();
		// Level 5 is not in the list, so after level 4 the next skill opens at 6.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 6, 7, 8, 9 }, open);
		Assert.Equal(6, Data.GetNextSkillOpenLevel(4));
		Assert.True(Data.GetSelectSkillInClearLevel(6));
		Assert.False(Data.GetSelectSkillInClearLevel(7));

		ClearLevels(4);
		RestartToMenu();
		Assert.Equal(Str(30021, 2), TextOf(Active<GamePlayInfoCtrl>()._storyNextSkillText));
		Assert.False(Menu._newSelectSkillArrow.activeSelf);
		Run("click MainMenuMgr.OnClickSkillPageOpenButton", "wait 1");
		// Each label shows its open level plus one, so level 0 appears as "1".
		Assert.Equal(open.Select(l => (l + 1).ToString()),
			Engine.FindActive<SkillLevelNumberCtrl>().Select(n => n.GetComponent<Text>().text));
		Assert.All(Engine.FindActive<Toggle>(), t => Assert.False(t.interactable));   // 선택 줄(6, 8)은 아직 닫혀 있다
		for (int t = 0; t < (int)InGameMgr.SkillType.EndIdx; t++)
			Assert.Equal(0, Data.GetSkillLevel((InGameMgr.SkillType)t));

		ClearLevels(6);
		Assert.True(Data.CheckNoSelectSkill());   // 레벨 6은 고를 때까지 어느 스킬도 올리지 않는다
		Assert.Equal(0, Data.GetSkillLevel(InGameMgr.SkillType.Penetrate));
		Assert.Equal(0, Data.GetSkillLevel(InGameMgr.SkillType.MultiShot));
		ClearLevels(7);   // 레벨 7은 집중 하나만 열려 저절로 오른다
		Assert.Equal(1, Data.GetSkillLevel(InGameMgr.SkillType.Concentrate));
	}

	[Fact]
	public void Rule_SkinOwnership_OnlySkinZeroOpen_UnownedSelectionFallsBack()
	{
		ToMenu();
		Assert.True(Data.GetSkinOpen(0));
		// The loop covers indices 1 up to GetRemoveAdsShopIdx - 1, so the remove-ads entry itself
		// is not checked.
		for (int i = 1; i < Data.GetRemoveAdsShopIdx(); i++)
			Assert.False(Data.GetSkinOpen(i));
		Assert.Equal(0, Data.GetSelectedSkin());

		Data.SetSelectedSkinIdx(3);   // 열리지 않은 스킨이 저장돼 있으면 고리는 스킨 0에 선다
		Data.SavePlayerData();
		RestartToMenu();
		Assert.Equal(0, Active<PCListCtrl>().GetTargetIdx());
	}
}
