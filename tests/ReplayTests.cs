/*
 * Records a run and plays it back, checking the menu's replay list, the RP and RPL files in the
 * persistent folder, and that playback repeats the live run. Watch steps the engine one frame at a
 * time and logs an Ev whenever the held-arrow count or the live NPC count changes. A live run and
 * its replay can then be compared event by event for counts, time and heading. Show parses the
 * text of the host's "show" dump, and Field reads private UI fields by reflection. MarkCleared
 * opens later levels and their skills without playing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Replay jobs, from the host's start: clear level 1 (index 0), the menu's replay page lists the run, a tap plays it back.
// Level 0 keeps the default layout: NPC_0 at (0,0,8) and NPC_1 at (0,0,12), straight ahead; its first start in a run shows a tutorial (Escape = OK).
public class ReplayTests : GameTest
{
	// what happened at one frame of a run: an arrow shot or an NPC death, with the play time and the player's heading
	record Ev(float Time, int Arrows, int Npcs, float Yaw);

	/// <summary>
	/// Pulls to (0, -0.5), then to the target, holds 1.2 s and lets go, so one shot takes 1.3 s
	/// plus after.
	/// </summary>
	static string[] Shot(float x, float y, float after = 1.5f)
	{
		// Uses the invariant culture so fractions are always written with a dot.
		string f(float v) => v.ToString(CultureInfo.InvariantCulture);
		return new[] { "stick 0 -0.5", "wait 0.1", "stick " + f(x) + " " + f(y), "wait 1.2", "stick up", "wait " + f(after) };
	}

	/// <summary>
	/// Miss aims down-left, away from the two NPCs ahead. HitLast waits 8 s after the final kill so
	/// the level's end plays out.
	/// </summary>
	static readonly string[] Miss = Shot(-0.7f, -0.7f);
	static readonly string[] Hit = Shot(0, -1);
	static readonly string[] HitLast = Shot(0, -1, 8f);

	void StartLevel0(bool firstRun)
	{
		// Only a fresh host needs the title steps. Later calls start from the main menu.
		if (firstRun)
			Run("wait 2", "click TitleMgr.OnTouchScreen", "wait 1", "click TitleMgr.OnClickBloodEffectClose", "wait 4",
				"click CartoonCtrl.OnCheck", "wait 3");
		Run("click MainMenuMgr.GoInGame 0 false New", "wait 4");
		// This is checked instead of assumed, because later starts in the same run skip the
		// tutorial.
		if (TutorialMgr.Instance.WaitOkButton())
			Run("key Escape", "wait 1");
	}

	// Runs the lines one frame at a time, noting each frame where the arrows left or the live NPCs change.
	List<Ev> Watch(params string[][] parts)
	{
		List<Ev> events = new List<Ev>();
		// The baseline is taken once before any line runs. Changes made during non-wait lines are
		// therefore logged at the next stepped frame.
		int arrows = Game.GetHaveArrowCount(), npcs = Game.GetLiveNPCCount();
		foreach (string line in parts.SelectMany(p => p))
		{
			if (line.StartsWith("wait "))
			{
				// Converts seconds to whole frames, rounding up. With a frame time of 0.02, "wait
				// 0.05" gives 2.5, which becomes 3 frames.
				int frames = (int)Math.Ceiling(float.Parse(line.Substring(5), CultureInfo.InvariantCulture) / Engine.FrameTime);
				for (int i = 0; i < frames; i++)
				{
					Engine.Step();
					// One Ev per frame, even when both counts change together. It stores the
					// counts after the change.
					if (Game.GetHaveArrowCount() != arrows || Game.GetLiveNPCCount() != npcs)
					{
						arrows = Game.GetHaveArrowCount();
						npcs = Game.GetLiveNPCCount();
						events.Add(new Ev(Game.GetPlayTime(), arrows, npcs, Player.transform.eulerAngles.y));
					}
				}
			}
			else
				Run(line);
		}
		return events;
	}

	// levels 0..last cleared as if played, with the skills they open
	static void MarkCleared(int last)
	{
		for (int l = 0; l <= last; l++)
		{
			DataMgr.Instance.SetClearLevelData(l, 1, 1f);
			DataMgr.Instance.SaveCompleteLevel(l);
		}
		// Run after the levels are marked, so the skill check sees them cleared.
		DataMgr.Instance.CheckSkillLevel();
	}

	static InGameMgr Game => InGameMgr.instance;
	static PlayerCtrl Player => Engine.FindActive<PlayerCtrl>().First();
	static ReplayDataMgr Replays => DataMgr.Instance._replayDataMgr;
	static List<ReplayButton> Entries => Engine.FindActive<ReplayButton>().ToList();

	static object Field(object o, string name)
	{
		return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	}

	static bool Active(object o, string field) => ((GameObject)Field(o, field)).activeSelf;
	static int Stars(ReplayButton b) => ((GameObject[])Field(b, "_starArr")).Count(s => s.activeSelf);
	static string Show(string output, int entry, string field)
	{
		// Keeps only the dump lines for that field of the cloned replay buttons, takes the
		// entry-th one and returns the text after ": ". ElementAt throws if there are fewer
		// matches.
		return output.Split('\n').Where(l => l.Contains("MenuReplayButton(Clone)/" + field + ":")).ElementAt(entry).Split(": ")[1].Trim();
	}

	/// <summary>
	/// For example, level 0 gives RP_0_&lt;n&gt;.dat, where n is the SaveType's integer value.
	/// </summary>
	string RpFile(int level, ReplayDataMgr.SaveType type) => Path.Combine(DataDir, "persistent", "RP_" + level + "_" + (int)type + ".dat");

	[Fact]
	public void ClearedLevelIsListedAndKept()
	{
		StartLevel0(true);
		Run(Hit.Concat(HitLast).ToArray());
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4");
		// The second pass comes after a Restart, so the same checks then read the list rebuilt
		// from the saved files.
		for (int pass = 0; pass < 2; pass++)
		{
			string show = Run("click MainMenuMgr.OnClickReplayPageButton", "wait 2", "show");
			for (int e = 0; e < 2; e++)
			{
				Assert.Equal("1", Show(show, e, "_levelNumber"));
				// Two hits from 10 arrows leave 8.
				Assert.Equal("8", Show(show, e, "_restArrowNumber"));
				Assert.Equal("10", Show(show, e, "_maxArrowNumber"));
				Assert.Equal("0", Show(show, e, "_minNumber"));
				// The seconds field shows the entry's clear time cut to whole seconds.
				Assert.Equal(((int)Replays.GetReplayDataInfoWithRealIdx(e).clearTime).ToString(), Show(show, e, "_secNumber"));
				Assert.Equal(3, Stars(Entries[e]));
				Assert.False(Active(Entries[e], "_unActiveObject"));
			}
			Assert.True(Active(Entries[0], "_bestObject"));
			Assert.False(Active(Entries[1], "_bestObject"));
			// Entry 2 belongs to an uncleared level, so it is dimmed and shows no stars.
			Assert.Equal(0, Stars(Entries[2]));
			Assert.True(Active(Entries[2], "_unActiveObject"));
			Assert.True(File.Exists(RpFile(0, ReplayDataMgr.SaveType.Best)));
			Assert.True(File.Exists(RpFile(0, ReplayDataMgr.SaveType.New)));
			Assert.True(File.Exists(Path.Combine(DataDir, "persistent", "RPL.dat")));
			Restart("wait 2", "click TitleMgr.OnTouchScreen", "wait 4");
		}
	}

	[Fact]
	public void TappedEntryPlaysTheRunBack()
	{
		StartLevel0(true);
		List<Ev> live = Watch(Miss, Hit, HitLast);
		// One miss, two hits and two deaths make 3 + 2 = 5 count changes.
		Assert.Equal(5, live.Count);
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4", "click MainMenuMgr.OnClickReplayPageButton", "wait 2");
		string gd = Path.Combine(DataDir, "persistent", "GD.dat");
		// The game data file is kept so the end of the test can show that a replay leaves it byte
		// for byte unchanged.
		byte[] saved = File.ReadAllBytes(gd);

		// a dimmed entry (level 2, no replay) does nothing
		Assert.DoesNotContain("scene", Run("click ReplayButton#2.OnClickButton", "wait 3"));
		Assert.False(Replays.NowReplaying());

		Assert.Contains("scene scStage_1", Run("click ReplayButton#1.OnClickButton", "wait 2"));
		Assert.True(Game.NowReplay());
		InGameUIMgr ui = Engine.FindActive<InGameUIMgr>().First();
		// During playback the joystick and quick restart are hidden and the replay badge is shown.
		Assert.False(Active(ui, "_joystick"));
		Assert.False(Active(ui, "_restartQuickButton"));
		Assert.True(Active(ui, "_rePlayIconBG"));

		List<Ev> replay = Watch(new[] { "wait 16" });
		Assert.Equal(live.Count, replay.Count);
		for (int i = 0; i < live.Count; i++)
		{
			Assert.Equal((live[i].Arrows, live[i].Npcs), (replay[i].Arrows, replay[i].Npcs));
			Assert.InRange(replay[i].Time - live[i].Time, -0.1f, 0.1f);
			// Maps the heading difference into -180..180, so 359 and 1 compare as (358 + 540) %
			// 360 - 180 = -2.
			Assert.InRange((live[i].Yaw - replay[i].Yaw + 540f) % 360f - 180f, -1f, 1f);
		}
		Assert.Equal(InGameUIMgr.InGamePopupType.Success, (InGameUIMgr.InGamePopupType)Field(ui, "_popupType"));
		// A replay's success popup offers no next level.
		Assert.False(Active(ui, "_nextButton"));

		Assert.Contains("scene scMainMenu", Run("click InGameUIMgr.OnClickEXITButton", "wait 4"));
		Assert.False(Replays.NowReplaying());
		Assert.Equal(saved, File.ReadAllBytes(gd));
	}

	[Fact]
	public void RecordedSkillsArePlayedBack()
	{
		StartLevel0(true);
		// Leaving level 0 first gets past the title and tutorial and back to the main menu.
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4");
		MarkCleared(6);
		Run("click MainMenuMgr.GoInGame 7 false New", "wait 4");
		List<Ev> live = Watch(new[] { "wait 0.5", "click InGameUIMgr.OnClickMultiShot" }, Shot(0, -1, 4f));
		Assert.Equal(InGameMgr.InGameState.Complete, Game.GetInGameState());
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4");

		// The true argument starts the saved New replay of level 7 instead of a live run.
		Run("click MainMenuMgr.GoInGame 7 true New", "wait 2");
		// MultiShot is already on 2 s into the replay, so the recorded skill press is applied
		// during playback.
		Assert.True(Game.GetSkillActive(InGameMgr.SkillType.MultiShot));
		List<Ev> replay = Watch(new[] { "wait 8" });
		Assert.False(Game.GetSkillActive(InGameMgr.SkillType.MultiShot));
		Assert.True(Game.GetSkillActive(InGameMgr.SkillType.Penetrate));
		Assert.Equal(live.Select(e => (e.Arrows, e.Npcs)), replay.Select(e => (e.Arrows, e.Npcs)));
		Assert.InRange(replay[0].Time - live[0].Time, -0.1f, 0.1f);
	}

	[Fact]
	public void ListScrollsToALaterLevelsEntry()
	{
		StartLevel0(true);
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4");
		MarkCleared(3);
		Run("click MainMenuMgr.GoInGame 4 false New", "wait 3");
		// Clears level 4 with a straight shot and then one down-right that takes the last NPC.
		List<Ev> live = Watch(Shot(0, -1), Shot(-0.426f, -0.905f, 4f));
		Assert.Equal(InGameMgr.InGameState.Complete, Game.GetInGameState());
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4", "click MainMenuMgr.OnClickReplayPageButton", "wait 2");
		// Position 8 is the first of level 4's two entries (4 · 2 = 8), and it is not on screen
		// before scrolling.
		Assert.DoesNotContain(Entries, e => e.GetButtonPositionIdx() == 8);

		// 20 entries of 100 with gaps of 10 in a view of 500: the content moves up to 1710 and back to 0
		RectTransform content = Engine.FindActive<MyScrollRect>().First().content;
		Run("drag 640 150 640 2500 1", "wait 0.5");
		// 1710 = 20 · 100 + 21 · 10 − 500, counting a gap above the first entry and below the
		// last.
		Assert.Equal(1710f, content.anchoredPosition3D.y);
		Assert.Contains(Entries, e => e.GetButtonPositionIdx() == 19);
		Run("drag 640 600 640 -2000 1", "wait 0.5");
		Assert.Equal(0f, content.anchoredPosition3D.y);
		Assert.Contains(Entries, e => e.GetButtonPositionIdx() == 0);

		Run("drag 640 150 640 450 1", "wait 0.5");
		// ReplayButton#n is a list index, not a position index, because buttons are reused as the
		// list scrolls, so the index is looked up.
		int best5 = Entries.FindIndex(e => e.GetButtonPositionIdx() == 8);
		Assert.Contains("scene scStage_5", Run("click ReplayButton#" + best5 + ".OnClickButton", "wait 2"));
		List<Ev> replay = Watch(new[] { "wait 10" });
		Assert.Equal(live.Select(e => (e.Arrows, e.Npcs)), replay.Select(e => (e.Arrows, e.Npcs)));
		Assert.Equal(InGameMgr.InGameState.Complete, Game.GetInGameState());
	}

	[Fact]
	public void ListMeasuresEntriesFromTheMiddleOfItsView()
	{
		// A fresh run with nothing cleared, opening the replay page straight from the main menu.
		Run("wait 2", "click TitleMgr.OnTouchScreen", "wait 1", "click TitleMgr.OnClickBloodEffectClose", "wait 4",
			"click CartoonCtrl.OnCheck", "wait 3", "click MainMenuMgr.OnClickReplayPageButton", "wait 2");
		ButtonScrollAreaMgr list = MainMenuMgr.instance._replayListPopup.GetComponent<ButtonScrollAreaMgr>();
		// entry 0 sits 10 + 50 below the top of a view 500 high: 190 above its middle
		Assert.Equal(190f, list.GetButtonPositionFromScreenCenter(0));
		// after a scroll, one of the entries (110 apart) is within half that of the middle
		Run("drag 640 150 640 450 1", "wait 0.5");
		Assert.Contains(Enumerable.Range(0, Entries.Count), i => Math.Abs(list.GetButtonPositionFromScreenCenter(i)) <= 55f);
	}

	[Fact]
	public void BestIsSavedOnlyOnARecord()
	{
		StartLevel0(true);
		Run(Hit.Concat(HitLast).ToArray());
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4");
		// Kept so the later, worse run can be shown to leave Best untouched.
		byte[] best = File.ReadAllBytes(RpFile(0, ReplayDataMgr.SaveType.Best));

		// a worse run (one miss): New is replaced, Best stays
		StartLevel0(false);
		// One miss and two hits leave 7 of 10 arrows, which is fewer than Best's 8, so only New is
		// rewritten.
		Run(Miss.Concat(Hit).Concat(HitLast).ToArray());
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4");
		Assert.Equal(best, File.ReadAllBytes(RpFile(0, ReplayDataMgr.SaveType.Best)));
		Assert.Equal(8, Replays.GetReplayDataInfo(0, ReplayDataMgr.SaveType.Best).haveArrow);
		Assert.Equal(7, Replays.GetReplayDataInfo(0, ReplayDataMgr.SaveType.New).haveArrow);

		// a shorter run over that longer New leaves a shorter file, not the longer one's tail
		long longer = new FileInfo(RpFile(0, ReplayDataMgr.SaveType.New)).Length;
		StartLevel0(false);
		Run(Hit.Concat(HitLast).ToArray());
		Run("click InGameUIMgr.OnClickEXITButton", "wait 4");
		Assert.True(new FileInfo(RpFile(0, ReplayDataMgr.SaveType.New)).Length < longer);
		// Loading the shorter New file must succeed. EndReplay then leaves the loaded-replay
		// state.
		Assert.True(Replays.LoadReplayData(0, ReplayDataMgr.SaveType.New));
		Replays.EndReplay();
	}

	[Fact]
	public void NothingIsSavedWhenAContinueWasUsedOrTheRunLeft()
	{
		StartLevel0(true);
		// Leaving through the menu mid-run writes no replay.
		Run("click InGameUIMgr.OnClickMenuButton", "wait 1", "click InGameUIMgr.OnClickEXITButton", "wait 4");
		StartLevel0(false);
		// Using a continue before clearing means the clear is not recorded either.
		Game.UseContinue();
		Run(Hit.Concat(HitLast).ToArray());
		Assert.Equal(InGameMgr.InGameState.Complete, Game.GetInGameState());
		Assert.False(File.Exists(RpFile(0, ReplayDataMgr.SaveType.New)));
		Assert.False(File.Exists(RpFile(0, ReplayDataMgr.SaveType.Best)));
		Assert.Equal(0, Replays.GetReplayDataInfo(0, ReplayDataMgr.SaveType.New).starCount);
	}

	[Fact]
	public void ReplayFileRoundTripAndVersion()
	{
		Run("wait 2");
		int levels = DataMgr.Instance.GetMaxLevel() + 1;
		// The manager is sized for level indices 0 through GetMaxLevel().
		ReplayDataMgr writer = new ReplayDataMgr(levels);
		writer.StartNewRecord(3);
		writer.RecordData(1.5, ReplayDataMgr.ReplayDataType.PCControl, 2, 45f);
		writer.RecordData(2.25, ReplayDataMgr.ReplayDataType.SkillControl, (int)InGameMgr.SkillType.BentShot, 1f);
		writer.EndRecord(2, 6, 10, 12.5, DataMgr.ClearLevelNewRecordType.New, ReplayDataMgr.SaveType.New);
		writer.SaveInfoFile();

		// A second manager reads the info file back, separate from the writer.
		ReplayDataMgr reader = new ReplayDataMgr(levels);
		ReplayDataMgr.ReplayDataInfo info = reader.GetReplayDataInfo(3, ReplayDataMgr.SaveType.New);
		Assert.Equal((GameVersion._nVersionCode, 2, 6, 10, 12.5), (info.clientVersion, info.starCount, info.haveArrow, info.maxArrow, info.clearTime));
		// Best was never written for level 3, so its info shows a client version of 0 and it will
		// not load.
		Assert.Equal(0, reader.GetReplayDataInfo(3, ReplayDataMgr.SaveType.Best).clientVersion);

		Assert.False(reader.LoadReplayData(3, ReplayDataMgr.SaveType.Best));
		Assert.False(reader.NowReplaying());
		Assert.True(reader.LoadReplayData(3, ReplayDataMgr.SaveType.New));
		ReplayDataMgr.ReplayDataHead head = reader.GetDataHead();
		Assert.Equal(GameVersion._nVersionCode, head.clientVersion);
		Assert.Equal((3, 2, 6, 10, 12.5, DataMgr.ClearLevelNewRecordType.New), (head.levelIdx, head.starCount, head.haveArrow, head.maxArrow, head.clearTime, head.recordType));
		Assert.Equal(2, reader.GetDataLenth());
		Assert.Equal((2.25, ReplayDataMgr.ReplayDataType.SkillControl, (int)InGameMgr.SkillType.BentShot, 1f), (reader.GetPlayTime(1), reader.GetData(1).type, reader.GetData(1).subType, reader.GetData(1).data));
		// Asking past the two recorded entries returns -1.
		Assert.Equal(-1, reader.GetPlayTime(2));
		reader.EndReplay();
		Assert.False(reader.NowReplaying());
	}
}
