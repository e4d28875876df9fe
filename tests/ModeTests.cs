/*
 * Plays defence mode and the target range from the host's start, aiming the joystick at mobs or
 * the board. It then checks scores, arrow counts, the game-over panel and the best scores read
 * back after a restart. A few cases test scoring rules on components directly. ToDefence first
 * clears enough levels to open defence mode and restarts, while ToTarget goes straight from the
 * first-run menu.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Defence mode and target range, from the host's start: title -> cartoon -> menu -> mode scene.
public class ModeTests : GameTest
{
	void ToMenu()
	{
		Run("wait 2", "click TitleMgr.OnTouchScreen", "wait 1", "click TitleMgr.OnClickBloodEffectClose", "wait 4",
			"click CartoonCtrl.OnCheck", "wait 3");
	}

	// 방어 모드 개방: 레벨 0..4 클리어 저장 (GD.dat), 메뉴 다시 시작
	void ToMenuWithDefenceOpen()
	{
		ToMenu();
		// The bound comes from game setting 0 and is inclusive. A single save after the loop
		// writes all the clears at once.
		for (int level = 0; level <= DataMgr.Instance.GetGameSettingData(0); level++)
			DataMgr.Instance.SetClearLevelData(level, 3, 20f);
		DataMgr.Instance.SaveCompleteLevel(0);
		Restart("wait 2", "click TitleMgr.OnTouchScreen", "wait 4");
	}

	string ToDefence()
	{
		ToMenuWithDefenceOpen();
		return Run("click MainMenuMgr.OnClickDefencePopupButton", "wait 1", "click MainMenuMgr.OnClickDefenceMode", "wait 3");
	}

	string ToTarget()
	{
		ToMenu();
		return Run("click MainMenuMgr.OnClickTargetRangePopupButton", "wait 1", "click MainMenuMgr.OnClickTargetRangeMode", "wait 3");
	}

	// 조이스틱을 목표 반대쪽으로 당겼다 놓는다
	string ShootAt(Vector3 target)
	{
		// Aims by pulling the other way: the flat direction from the fire position to the target
		// is negated. A target straight ahead along +z gives "stick 0.000 -1.000".
		// InvariantCulture keeps a dot as the decimal mark whatever the machine's locale.
		Vector3 d = target - Scenes.PlayerFirePosition;
		d.y = 0f;
		d.Normalize();
		return Run(string.Format(CultureInfo.InvariantCulture, "stick {0:F3} {1:F3}", -d.x, -d.z), "wait 1.2", "stick up");
	}

	static NPCCtrl NearestMob()
	{
		// Takes the living mob with the smallest z; First throws if none is alive.
		return Engine.FindActive<NPCCtrl>().Where(n => !n._isDead).OrderBy(n => n.transform.position.z).First();
	}

	[Fact]
	public void Defence_kills_score_arrows_return_and_death_saves_the_best()
	{
		Assert.Contains("scene scDefence_2", ToDefence());
		Run("wait 9");
		// The wait lets at least two mobs spawn before the shot.
		Assert.True(InGameMgr.instance.GetNPCCount() >= 2);

		string o = ShootAt(NearestMob().transform.position) + Run("wait 0.5", "show", "wait 0.5", "show");
		int score = InGameMgr.instance.GetModeScore();
		// A kill shows +10, and the score stays a multiple of 10. The spent arrows return within
		// five seconds, back to 30.
		Assert.True(score > 0 && score % 10 == 0);
		Assert.Contains("ScoreText(Clone): +10", o);
		Assert.True(InGameMgr.instance.GetHaveArrowCount() < 30);
		Run("wait 5");
		Assert.Equal(30, InGameMgr.instance.GetHaveArrowCount());

		// After 40 more seconds the round is over. The panel shows the score and the gap to the
		// rank 1 threshold. After exiting, the menu shows the score, and the rank list shows that
		// threshold.
		o = Run("wait 40", "show");
		Assert.Equal(InGameMgr.InGameState.Over, InGameMgr.instance.GetInGameState());
		Assert.Contains("_modeCurrentScoreNumber: " + score, o);
		Assert.Contains("_defenceNextGradeText: 다음 등급까지 " + (DataMgr.Instance.GetDefenceRankScore(1) - score), o);

		o = Run("click InGameUIMgr.OnClickEXITButton", "wait 4", "show");
		Assert.Contains("scene scMainMenu", o);
		Assert.Contains("_defenceModeScore: " + score, o);
		Assert.Contains("_rankScoreObject: " + DataMgr.Instance.GetDefenceRankScore(1), Run("click MainMenuMgr.OnClickDefenceRankList", "wait 1", "show"));
		Restart("wait 2");
		Assert.Equal(score, DataMgr.Instance.GetDefenceLevelScore(0));
	}

	[Fact]
	public void Defence_restart_reloads_the_mode()
	{
		ToDefence();
		// 60 seconds reaches the end of a round, and restart must reload the same scene in Play
		// state.
		string o = Run("wait 60", "click InGameUIMgr.OnClickRestartButton", "wait 3");
		Assert.Contains("scene scDefence_2", o);
		Assert.Equal(InGameMgr.InGameState.Play, InGameMgr.instance.GetInGameState());
	}

	[Fact]
	public void Target_range_scores_rings_and_saves_the_best()
	{
		Assert.Contains("scene scTarget_1", ToTarget());
		Assert.Equal(30, InGameMgr.instance.GetHaveArrowCount());
		TargetBoardCtrl board = Engine.FindActive<TargetBoardCtrl>().First();
		string o = ShootAt(board.transform.position) + Run("wait 0.5", "show");
		// A centre hit scores 800 and either breaks the board or leaves the arrow stuck in it.
		Assert.Contains("ScoreText(Clone): +800", o);
		Assert.True(board._brokenDecal.activeSelf || board.GetComponentsInChildren<ArrowCtrl>().Length > 0);
		int score = InGameMgr.instance.GetModeScore();
		Assert.True(score >= 800);

		o = Run("wait 40", "show");
		Assert.Equal(InGameMgr.InGameState.Over, InGameMgr.instance.GetInGameState());
		Assert.Contains("_modeCurrentScoreNumber: " + score, o);
		Assert.Contains("scene scMainMenu", Run("click InGameUIMgr.OnClickEXITButton", "wait 4"));
		Restart("wait 2");
		Assert.Equal(score, DataMgr.Instance.GetTargetRangeScore(0));
	}

	[Theory]
	[InlineData(0.138f, 800)]
	[InlineData(0.2f, 640)]
	[InlineData(0.3f, 480)]
	[InlineData(0.5f, 320)]
	[InlineData(0.644f, 160)]
	[InlineData(0.7f, 50)]
	public void Ring_score_falls_with_the_distance_from_the_centre(float distance, int score)
	{
		// Only the listed distances are pinned. Scores fall as the distance grows, from 800 near
		// the centre to 50 at 0.7.
		Assert.Equal(score, new GameObject("board").AddComponent<TargetBoardCtrl>().GetScoreWithDistance(distance));
	}

	[Fact]
	public void Best_scores_are_kept_only_when_beaten_and_saved()
	{
		ToMenu();
		Assert.Equal(DataMgr.ClearLevelNewRecordType.New, DataMgr.Instance.SetDefenceLevelBestScore(0, 500));
		// A lower score and an equal score both return None and keep the old best, so only a
		// strictly higher score is a new record.
		Assert.Equal(DataMgr.ClearLevelNewRecordType.None, DataMgr.Instance.SetDefenceLevelBestScore(0, 400));
		Assert.Equal(DataMgr.ClearLevelNewRecordType.New, DataMgr.Instance.SetTargetRangeLevelBestScore(0, 1600));
		Assert.Equal(DataMgr.ClearLevelNewRecordType.None, DataMgr.Instance.SetTargetRangeLevelBestScore(0, 1600));
		DataMgr.Instance.SaveCompleteLevel(-1);
		Restart("wait 2");
		Assert.Equal(500, DataMgr.Instance.GetDefenceLevelScore(0));
		Assert.Equal(1600, DataMgr.Instance.GetTargetRangeScore(0));
	}

	[Fact]
	public void Mob_score_depends_on_its_type_and_an_explosion_kill_counts_twice()
	{
		ToDefence();
		Run("wait 4");
		NPCCtrl mob = NearestMob();
		mob.SetDefenceModeType(DefenceMgr.DefenceMobType.Big);
		// Killing a Big mob by explosion doubles its score, shown as "+N x2".
		mob.SetDieExplosion(1000f, mob.transform.position, 3f, 100);
		int big = DataMgr.Instance.GetDefenceMobScore((int)DefenceMgr.DefenceMobType.Big);
		Assert.Equal(big * 2, InGameMgr.instance.GetModeScore());
		Assert.Contains("ScoreText(Clone): +" + big + " x2", Run("show"));
		Assert.True(big > DataMgr.Instance.GetDefenceMobScore((int)DefenceMgr.DefenceMobType.Normal));

		// 죽은 몹은 가라앉은 뒤 풀로 돌아간다
		Run("wait 8");
		Assert.DoesNotContain(mob, Engine.FindActive<NPCCtrl>());
	}

	[Fact]
	public void Arrows_come_back_all_at_once_after_the_regeneration_time()
	{
		ToDefence();
		InGameMgr.instance.UseArrow(5);
		Run("wait 2.5");
		// After 2.5 s the value is between 0.4 and 0.6 and no arrow has come back. After 2.6 s
		// more, all five return at once and the value drops to 0.
		Assert.InRange(DefenceMgr.instance.GetArrowGenTimeR(), 0.4f, 0.6f);
		Assert.Equal(25, InGameMgr.instance.GetHaveArrowCount());
		Run("wait 2.6");
		Assert.Equal(30, InGameMgr.instance.GetHaveArrowCount());
		Assert.Equal(0f, DefenceMgr.instance.GetArrowGenTimeR());
	}
}
