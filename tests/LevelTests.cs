/*
 * Plays the game through the host's text commands (waits, clicks, stick moves, keys) and checks
 * the result by reading managers and scene objects, some through reflection on private UI fields.
 * Each test reaches a level through ToLevel, which plays the title sequence once per test
 * instance, records cleared levels in DataMgr so skills open, then starts the level from the menu.
 * Shot builds the commands for one drawn and released aim, and Shots chains several into one Run
 * so their output returns together. After Restart the host boots again, so the checks that follow
 * read what was saved to the data folder. Record, star and score rules are checked by calling
 * DataMgr directly once a level is up.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Story level jobs, each from the host's start: title -> (first run: blood popup, cartoon) -> menu -> level.
// Levels 0, 7, 8 and 9 keep the default layout: NPC_0 at (0,0,8) and NPC_1 at (0,0,12), straight ahead of the player.
public class LevelTests : GameTest
{
	// Goes to the menu on a first run, marks levels 0..clearTo as cleared (to open skills), then starts the level.
	// Level 0 opens with a tutorial that waits for OK: Escape answers it.
	bool _started;

	/// <summary>
	/// The title run's output is dropped: the returned text covers only the level start and, for
	/// level 0, the tutorial answer. A second call in the same test skips the title, so the host
	/// must be back at the menu first, as SkillButtonsFollowProgress does with its exit.
	/// </summary>
	protected string ToLevel(int level, int clearTo = -1)
	{
		// xUnit makes a new instance per test, so _started is false in each test's first call; the
		// blood popup and cartoon are expected then because the base constructor empties the data
		// folder.
		if (_started == false)
			Run("wait 2", "click TitleMgr.OnTouchScreen", "wait 1", "click TitleMgr.OnClickBloodEffectClose", "wait 4",
				"click CartoonCtrl.OnCheck", "wait 3");
		_started = true;
		// With the default clearTo of -1 the loop never runs; ToLevel(7, 6) records levels 0
		// through 6, each with one arrow and one second.
		for (int l = 0; l <= clearTo; l++)
		{
			DataMgr.Instance.SetClearLevelData(l, 1, 1f);
			DataMgr.Instance.SaveCompleteLevel(l);
		}
		// Runs after the loop so the skill check sees the levels just recorded.
		DataMgr.Instance.CheckSkillLevel();
		// The wait lets the level scene load before any assertion reads it.
		string output = Run("click MainMenuMgr.GoInGame " + level + " false New", "wait 3");
		if (level == 0)
			output += Run("key Escape", "wait 1");
		return output;
	}

	// A pull on the aim stick from the centre to (x, y), held, then let go.
	protected static string[] Shot(float x, float y, float after = 1.5f)
	{
		// The first stick move to (0, -0.5) starts the pull at the centre, the 1.2 s hold draws
		// the bow, and "after" sets how long the arrow flies before the next command: 0.1 s leaves
		// arrows in the air to count, 8 s lets the result popup appear.
		return new[] { "stick 0 -0.5", "wait 0.1", "stick " + F(x) + " " + F(y), "wait 1.2", "stick up", "wait " + F(after) };
	}

	protected string Shots(params string[][] shots)
	{
		// The shots' command arrays are flattened in order into one Run.
		return Run(shots.SelectMany(s => s).ToArray());
	}

	static string F(float v)
	{
		// Invariant culture keeps the decimal point a dot, so 0.5 is never written as "0,5".
		return v.ToString(CultureInfo.InvariantCulture);
	}

	protected static InGameMgr Game => InGameMgr.instance;
	/// <summary>
	/// First() throws when no such object is active, so these are read only while a level scene is
	/// loaded.
	/// </summary>
	protected static InGameUIMgr UI => Engine.FindActive<InGameUIMgr>().First();
	protected static PlayerCtrl Player => Engine.FindActive<PlayerCtrl>().First();

	protected static object Field(object o, string name)
	{
		// Looks up the field by exact name on the object's runtime type, public or not; a wrong
		// name makes GetField return null and the GetValue call throw.
		return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	}

	protected static InGameUIMgr.InGamePopupType Popup => (InGameUIMgr.InGamePopupType)Field(UI, "_popupType");
	protected static bool UIActive(string field) => ((GameObject)Field(UI, field)).activeSelf;

	protected static List<ArrowCtrl> Arrows => Engine.FindActive<ArrowCtrl>().ToList();
	/// <summary>
	/// Dead NPCs are still found here: the tests read GetDeadID from them after the kill.
	/// </summary>
	protected static NPCCtrl Npc(int i) => Engine.FindActive<NPCCtrl>().First(n => n.name == "NPC_" + i);

	[Fact]
	public void AimAndShoot()
	{
		ToLevel(0);
		Run("stick 0 -0.5", "wait 0.1", "stick 0 -1", "wait 1");
		Assert.True(Player._trajectoryLine.activeSelf);
		Assert.True(GameObject.Find("Main Camera").GetComponent<Camera>().fieldOfView < 60f);
		// The full pull brings the player to the fire position while aiming.
		Assert.Equal(Scenes.PlayerFirePosition, Player.transform.position);
		// A pull down and to the right turns the player to yaw 315, and the arrow then leaves
		// towards negative x.
		Run("stick 0.7 -0.7", "wait 0.2");
		Assert.Equal(315f, Player.transform.eulerAngles.y, 1);
		Run("stick up", "wait 0.3");
		// the release resets the aim to the player's yaw: syncing to it keeps the player where it is
		Player.SyncTargetAngle();
		Assert.Equal(315f, Player.transform.eulerAngles.y, 1);
		// One of the ten arrows is spent, and it is the only arrow in flight.
		Assert.Equal(9, Game.GetHaveArrowCount());
		Assert.Single(Arrows);
		Assert.Equal(1, Game.GetLiveArrowCount());
		Assert.True(Arrows[0].transform.position.x < -1f);

		// drawn, then pushed back to a weak forward stick and let go: a cancel, the player dodges back
		Run("wait 3", "stick 0 -0.5", "wait 0.1", "stick 0 -1", "wait 1", "stick 0 0.2", "wait 0.2", "stick up", "wait 1.5");
		// The count is still 9: the cancelled draw spends no arrow.
		Assert.Equal(9, Game.GetHaveArrowCount());
		Assert.Equal(Scenes.PlayerHidePosition, Player.transform.position);
		Assert.False(Player._trajectoryLine.activeSelf);
	}

	[Fact]
	public void SkillButtonsFollowProgress()
	{
		ToLevel(0);
		// With nothing cleared, level 0 shows neither of these skill buttons.
		Assert.False(UIActive("_skillPenetrateButton"));
		Assert.False(UIActive("_skillBentShotButton"));
		Run("click InGameUIMgr.OnClickEXITButton", "wait 3");
		ToLevel(7, 6);
		Assert.True(UIActive("_skillPenetrateButton"));
		Assert.True(UIActive("_skillConcentrateButton"));
		Assert.True(UIActive("_skillMultiShotButton"));
		Assert.True(UIActive("_skillBentShotButton"));
		Assert.True(UIActive("_skillDetailedAngleButton"));
	}

	[Fact]
	public void SelectedSkinPlaysTheLevel()
	{
		ToLevel(0);
		Run("click InGameUIMgr.OnClickEXITButton", "wait 3");
		DataMgr.Instance.AddSkinOpen(1);   // 스토어 대신 테스트가 스킨을 연다
		DataMgr.Instance.SetSelectedSkinIdx(1);
		ToLevel(7, 6);
		// Skin index 1 spawns the player from its own prefab, hence the clone name.
		Assert.Equal("InGamePC_1(Clone)", Player.name);
		// One straight shot clears level 7, whose two NPCs stand in line.
		Run(Shot(0, -1));
		Assert.Equal(InGameMgr.InGameState.Complete, Game.GetInGameState());
	}

	[Fact]
	public void PenetrateAndMultiShot()
	{
		ToLevel(7, 6);
		Assert.True(Game.GetSkillActive(InGameMgr.SkillType.Penetrate));
		Assert.True(Game.GetSkillActive(InGameMgr.SkillType.MultiShot));
		Run(Shot(0, -1, 0.1f));
		// MultiShot puts three arrows in the air but spends one from the stock.
		Assert.Equal(3, Arrows.Count);
		Assert.Equal(Game.GetMaxArrowCount() - 1, Game.GetHaveArrowCount());
		Run("wait 1");
		Assert.Equal(0, Game.GetLiveNPCCount());
		// Arrow id 0 is the centre arrow of the first shot.
		Assert.Equal(2, Arrows.First(a => a.GetID() == 0).GetHitCount());
		Assert.Equal(0, Npc(1).GetDeadID());	// the arrow pierced NPC_0 and killed NPC_1 too
		Assert.Equal(InGameMgr.InGameState.Complete, Game.GetInGameState());
	}

	[Fact]
	public void BentShotCurvesLeftThenRight()
	{
		ToLevel(7, 6);
		// Level 7 starts with Penetrate and MultiShot on: the first two clicks turn them off, the
		// third turns bent shot on in its Left state.
		Run("click InGameUIMgr.OnClickPenetrate", "click InGameUIMgr.OnClickMultiShot", "click InGameUIMgr.OnClickBentShot");
		Assert.Equal(InGameMgr.BentShotActiveState.Left, Game.GetBentShotActiveState());
		Run(Shot(0, -1, 0.2f));
		Assert.True(Arrows.Single().transform.position.x < 0f);
		Run("wait 3", "click InGameUIMgr.OnClickBentShot");
		Assert.Equal(InGameMgr.BentShotActiveState.Right, Game.GetBentShotActiveState());
		Run(Shot(0, -1, 0.2f));
		// The second shot's arrows carry id 100, the first shot's id 0.
		Assert.True(Arrows.Single(a => a.GetID() == 100).transform.position.x > 0f);
		// Bent shot cycles Left, Right, then off on the third press.
		Run("wait 3", "click InGameUIMgr.OnClickBentShot");
		Assert.False(Game.GetSkillActive(InGameMgr.SkillType.BentShot));
	}

	[Fact]
	public void ConcentrateSlowsThenCoolsDown()
	{
		ToLevel(7, 6);
		Run("click InGameUIMgr.OnClickConcentrate", "wait 1");
		Assert.True(Game.GetSkillActive(InGameMgr.SkillType.Concentrate));
		Assert.Equal(DataMgr.Instance.GetSkillConcentrateSlowRatio(), Game.GetGameSpeed(), 2);
		float gauge = Game.GetSkillGaugeRatio(InGameMgr.SkillType.Concentrate);
		// One second into the skill the gauge has drained part way, not to empty.
		Assert.InRange(gauge, 0.5f, 0.99f);
		// a pause and resume keep the NPCs at the slow speed
		Assert.Equal(DataMgr.Instance.GetSkillConcentrateSlowRatio(), Npc(0)._animator.speed, 3);
		Run("key Escape", "wait 1", "key Escape", "wait 1");
		Assert.False(Game.GetPause());
		Assert.Equal(DataMgr.Instance.GetSkillConcentrateSlowRatio(), Npc(0)._animator.speed, 3);
		// Waits out the skill's whole active time, after which speed returns to 1 and the gauge
		// starts again near empty.
		Run("wait " + F(DataMgr.Instance.GetSkillActiveTime(InGameMgr.SkillType.Concentrate)));
		Assert.False(Game.GetSkillActive(InGameMgr.SkillType.Concentrate));
		Assert.Equal(1f, Game.GetGameSpeed(), 2);
		Assert.True(Game.GetSkillGaugeRatio(InGameMgr.SkillType.Concentrate) < 0.2f);
		// cooling down: a press does nothing
		Run("click InGameUIMgr.OnClickConcentrate");
		Assert.False(Game.GetSkillActive(InGameMgr.SkillType.Concentrate));
	}

	[Fact]
	public void DetailedAngleTurnsFiner()
	{
		ToLevel(7, 6);
		Run("click InGameUIMgr.TouchDownDetailedAngleButton", "stick 0 -0.5", "wait 0.1", "stick 0 -1", "wait 1.2");
		Run("stick 0.17 -0.98", "wait 0.2");
		// Worked turn: (0.17, -0.98) is about 10 degrees off straight down, yet the yaw moves only
		// 2 degrees; (0.17, 0.98) at about 170 degrees gives 34, and (-0.17, 0.98) at about 190
		// degrees gives 38, so the fine mode turns about a fifth as far.
		Assert.Equal(358f, Player.transform.eulerAngles.y, 0);
		// the stick swings over to the top, then on across its 0/360 seam: the turn goes on the same way
		Run("stick 0.17 0.98", "wait 0.2");
		Assert.Equal(326f, Player.transform.eulerAngles.y, 0);
		Run("stick -0.17 0.98", "wait 0.2");
		Assert.Equal(322f, Player.transform.eulerAngles.y, 0);
		Run("click InGameUIMgr.TouchUpDetailedAngleButton", "stick 0.34 -0.94", "wait 0.2");
		// With the button released, (0.34, -0.94), about 20 degrees off, turns the full 20 degrees
		// to 340.
		Assert.Equal(340f, Player.transform.eulerAngles.y, 0);
	}

	[Fact]
	public void ClearShowsResultAndSaves()
	{
		ToLevel(0);
		// Two straight shots clear level 0; the long wait after the second lets the success popup
		// open.
		string output = Shots(Shot(0, -1), Shot(0, -1, 8f));
		Assert.Equal(InGameUIMgr.InGamePopupType.Success, Popup);
		Assert.True(UIActive("_successPopupStar_3"));
		Assert.True(UIActive("_successPopupNewArrowCountImg"));
		Assert.True(UIActive("_successPopupNewTimeCountImg"));
		Assert.Contains("analytics LevelFirstClear_1", output);
		string show = Run("show");
		// Ten arrows minus the two used leave 8.
		Assert.Contains("_successPopupHaveArrowNumber: 8", show);
		Assert.Contains("_arrowScoreNumber: " + DataMgr.Instance.GetArrowScore(2), show);

		// GD.dat holds the clear; the menu lets level 1 start
		Restart("wait 2", "click TitleMgr.OnTouchScreen", "wait 4");
		Assert.Equal(0, DataMgr.Instance.GetLastClearLevel());
		Assert.Equal(2, DataMgr.Instance.GetUseArrow(0));
		Assert.InRange(DataMgr.Instance.GetClearTime(0), 1f, 30f);
		Assert.Equal(3, DataMgr.Instance.GetStageStarCount(0));
		// Scene numbers run one above the level index: level 1 loads scStage_2.
		Assert.Contains("scene scStage_2", Run("click MainMenuMgr.GoInGame 1 false New", "wait 3"));
	}

	[Fact]
	public void FailWhenArrowsRunOut()
	{
		ToLevel(0);
		// Each pull down and to the right misses, so ten shots spend every arrow.
		for (int i = 0; i < 10; i++)
			Run(Shot(-0.7f, -0.7f));
		// the last arrow is still flying: not over yet
		Assert.Equal(0, Game.GetHaveArrowCount());
		Assert.Equal(1, Game.GetLiveArrowCount());
		Assert.Equal(InGameMgr.InGameState.Play, Game.GetInGameState());
		Run("wait 8");
		Assert.Equal(InGameUIMgr.InGamePopupType.Fail_Arrow, Popup);
		Assert.False(UIActive("_rewardAdsButton"));
		Restart("wait 2", "click TitleMgr.OnTouchScreen", "wait 4");
		// The failure was counted and saved before the restart.
		Assert.Equal(1, DataMgr.Instance.GetFailCount(0));
	}

	[Fact]
	public void PauseResumeAndOptions()
	{
		ToLevel(0);
		// 뒤로 키: 멈춘 뒤 두 번째에 다시 간다 (옵션 하위 팝업은 닫혀 있다)
		Run("key Escape", "wait 2");
		Assert.True(Game.GetPause());
		// Play time stands still while paused and runs again after the resume.
		float time = Game.GetPlayTime();
		Run("key Escape", "wait 2");
		Assert.False(Game.GetPause());
		Assert.True(Game.GetPlayTime() > time + 1f);

		Run("click InGameUIMgr.OnClickMenuButton", "wait 1");
		Assert.True(Game.GetPause());
		time = Game.GetPlayTime();
		string show = Run("wait 2", "show");
		Assert.Equal(time, Game.GetPlayTime());
		// The pause menu shows ten arrows less level 0's star arrow condition.
		Assert.Contains("_menuHaveArrowCount: " + (10 - DataMgr.Instance.GetStageStarConditionUseArrowCount(0)), show);
		Assert.Contains("_menuTimeLimitSec: 30", show);

		bool bgm = DataMgr.Instance.GetBGMFlag();
		Run("click InGameUIMgr.OnClickOptionButton", "wait 0.5", "click InGameUIMgr.OnClickBGMButton",
			"click InGameUIMgr.OnClickOptionSubpopupExit", "wait 0.5", "click InGameUIMgr.OnClickResumeButton", "wait 1");
		Assert.False(Game.GetPause());
		Run("wait 1");
		Assert.True(Game.GetPlayTime() > time + 0.5f);

		Restart("wait 2", "click TitleMgr.OnTouchScreen", "wait 4");
		// The BGM toggle made in the option popup was saved and survives the reboot.
		Assert.Equal(!bgm, DataMgr.Instance.GetBGMFlag());
	}

	[Fact]
	public void LeaveByNextRestartExit()
	{
		ToLevel(0);
		// The restart reloads level 0's own scene.
		Assert.Contains("scene scStage_1", Run("click InGameUIMgr.OnClickMenuButton", "wait 1", "click InGameUIMgr.OnClickRestartButton", "wait 3"));
		Assert.Contains("scene scMainMenu", Run("click InGameUIMgr.OnClickMenuButton", "wait 1", "click InGameUIMgr.OnClickEXITButton", "wait 3"));
		// both the restart and the exit count as a cancel
		Assert.Equal(2, DataMgr.Instance.GetCancelCount(0));
		// A fresh start of level 0 shows the tutorial again, so Escape answers it before shooting.
		Run("click MainMenuMgr.GoInGame 0 false New", "wait 3", "key Escape", "wait 1");
		Shots(Shot(0, -1), Shot(0, -1, 8f));
		Assert.Contains("scene scStage_2", Run("click InGameUIMgr.OnClickNextButton", "wait 5"));
	}

	[Fact]
	public void LastLevelLeadsToEnding()
	{
		ToLevel(9, 8);
		Shots(Shot(0, -1, 8f));
		// Next after the last level goes to the ending, and the ending's check returns to the
		// menu.
		Assert.Contains("scene scEnding", Run("click InGameUIMgr.OnClickNextButton", "wait 3"));
		Assert.Contains("scene scMainMenu", Run("click EndingCtrl.OnCheck", "wait 3"));
		Run("click MainMenuMgr.GoInGame 9 false New", "wait 3");
		Shots(Shot(0, -1, 8f));
		// Exit from the last level's result also leads to the ending.
		Assert.Contains("scene scEnding", Run("click InGameUIMgr.OnClickEXITButton", "wait 3"));
	}

	// Level 2 (the level GameSetting[7] names) has four NPCs: two straight ahead, one each side at (+-3, 0, 10).
	string ClearReviewLevel()
	{
		// A stick pull to one side sends the arrow to the other, as AimAndShoot shows, so the two
		// angled shots take the side NPCs in turn.
		return Shots(Shot(0, -1), Shot(0.333f, -0.943f), Shot(-0.333f, -0.943f, 7f));
	}

	[Fact]
	public void ReviewPopupOnceYes()
	{
		ToLevel(2, 1);
		ClearReviewLevel();
		Run("click InGameUIMgr.OnClickNextButton", "wait 1");
		// Next after clearing this level opens the review popup instead of loading the next scene,
		// and the game stays Complete.
		Assert.Equal(InGameUIMgr.InGamePopupType.Review, Popup);
		Assert.Equal(InGameMgr.InGameState.Complete, Game.GetInGameState());
		string output = Run("click InGameUIMgr.OnClickLikeYesButton", "wait 0.5", "click InGameUIMgr.OnClickRatingYesButton", "wait 0.5");
		Assert.Contains("open url: market://details?id=", output);
		// Ending the popup goes on where Next was heading, to level 3's scene.
		Assert.Contains("scene scStage_4", Run("click InGameUIMgr.OnClickReviewPopupEnd", "wait 5"));

		// once only
		Run("click InGameUIMgr.OnClickEXITButton", "wait 3", "click MainMenuMgr.GoInGame 2 false New", "wait 3");
		ClearReviewLevel();
		// The second clear skips the popup and goes straight on.
		Assert.Contains("scene scStage_4", Run("click InGameUIMgr.OnClickNextButton", "wait 5"));
	}

	[Fact]
	public void ReviewPopupNoSendsFeedback()
	{
		ToLevel(2, 1);
		ClearReviewLevel();
		// Exit opens the popup as well, and ending it returns to the menu.
		Run("click InGameUIMgr.OnClickEXITButton", "wait 1");
		Assert.Equal(InGameUIMgr.InGamePopupType.Review, Popup);
		string output = Run("click InGameUIMgr.OnClickLikeNoButton", "wait 0.5", "click InGameUIMgr.OnClickFeedBackYesButton", "wait 0.5");
		Assert.Contains("open url: mailto:", output);
		Assert.Contains("scene scMainMenu", Run("click InGameUIMgr.OnClickReviewPopupEnd", "wait 4"));
	}

	// ---- rules

	[Fact]
	public void PierceCounting()
	{
		// penetrate off (PenetrateAndMultiShot has it on): the arrow sticks in the first NPC and is no longer a live arrow
		ToLevel(7, 6);
		// Both skills start on at level 7; these clicks switch them off.
		Run("click InGameUIMgr.OnClickMultiShot", "click InGameUIMgr.OnClickPenetrate");
		Run(Shot(0, -1, 1f));
		ArrowCtrl arrow = Arrows.Single();
		Assert.True(arrow.IsHold());
		Assert.Equal(1, arrow.GetHitCount());
		Assert.Equal(0, Game.GetLiveArrowCount());
		Assert.Equal(1, Game.GetLiveNPCCount());
		// the next shot passes the dead NPC and gets a new id
		Run(Shot(0, -1, 1f));
		// The second shot, id 100, kills NPC_1.
		Assert.Equal(100, Npc(1).GetDeadID());
	}

	[Fact]
	public void ClearRecordAndStarRules()
	{
		ToLevel(0);
		DataMgr d = DataMgr.Instance;
		int starArrow = d.GetStageStarConditionUseArrowCount(3), starSec = d.GetStageStarConditionPlaySecond(3);
		// Level 3 is recorded here without being played; the first clear, over both conditions, is
		// a New record worth one star.
		Assert.Equal(DataMgr.ClearLevelNewRecordType.New, d.SetClearLevelData(3, starArrow + 1, starSec + 1f));
		Assert.Equal(1, d.GetStageStarCount(3));
		// Worse on both counts sets no record.
		Assert.Equal(DataMgr.ClearLevelNewRecordType.None, d.SetClearLevelData(3, starArrow + 2, starSec + 2f));
		// Meeting the arrow condition alone gives an Arrow record and a second star.
		Assert.Equal(DataMgr.ClearLevelNewRecordType.Arrow, d.SetClearLevelData(3, starArrow, starSec + 5f));
		Assert.Equal(2, d.GetStageStarCount(3));
		// Meeting the time condition alone gives a Time record.
		Assert.Equal(DataMgr.ClearLevelNewRecordType.Time, d.SetClearLevelData(3, starArrow + 3, starSec));
		// Better on both gives All and the third star.
		Assert.Equal(DataMgr.ClearLevelNewRecordType.All, d.SetClearLevelData(3, 1, 1f));
		Assert.Equal(3, d.GetStageStarCount(3));
		// stars never drop, bests keep the minimum
		d.SetClearLevelData(3, starArrow + 5, starSec + 5f);
		Assert.Equal(3, d.GetStageStarCount(3));
		Assert.Equal(1, d.GetUseArrow(3));
		Assert.Equal(1f, d.GetClearTime(3));
		// Recording level 3 made it the last cleared level.
		Assert.Equal(3, d.GetLastClearLevel());
	}

	[Fact]
	public void ArrowAndTimeScores()
	{
		ToLevel(0);
		DataMgr d = DataMgr.Instance;
		// Fewer arrows or a shorter time score higher.
		Assert.True(d.GetArrowScore(1) > d.GetArrowScore(2));
		Assert.True(d.GetTimeScore(5f) > d.GetTimeScore(10f));
		// Very large uses score zero.
		Assert.Equal(0, d.GetArrowScore(100000));
		Assert.Equal(0, d.GetTimeScore(100000f));
	}
}
