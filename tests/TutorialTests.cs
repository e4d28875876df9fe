/*
 * Xunit tests that drive the game with Run script commands from the title screen into a level,
 * then check the tutorial row index, the in-game pause flag and which tutorial UI objects are
 * active. Every test starts with ToLevel, so the saved clear state it sets up decides which
 * tutorial row, if any, opens on entry.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Tutorial in the first levels, from the host's start. Table rows: 0 = level 0, pause, OK button;
// 1 = after row 0, touch guide, ends with the first draw; 2 = level 1, pause, screen tap.
public class TutorialTests : GameTest
{
	// First run to the menu, levels 0..clearTo marked cleared, then the level started.
	void ToLevel(int level, int clearTo = -1)
	{
		Run("wait 2", "click TitleMgr.OnTouchScreen", "wait 1", "click TitleMgr.OnClickBloodEffectClose", "wait 4",
			"click CartoonCtrl.OnCheck", "wait 3");
		// With the default clearTo of -1 this loop never runs, and clearTo 0 clears only level 0.
		for (int l = 0; l <= clearTo; l++)
		{
			DataMgr.Instance.SetClearLevelData(l, 1, 1f);
			DataMgr.Instance.SaveCompleteLevel(l);
		}
		Run("click MainMenuMgr.GoInGame " + level + " false New", "wait 3");
	}

	static TutorialMgr Mgr => TutorialMgr.Instance;
	/// <summary>
	/// Reads the private _currentIdx field by reflection, so renaming that field makes GetField
	/// return null and this getter throws.
	/// </summary>
	static int Current => (int)typeof(TutorialMgr).GetField("_currentIdx", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Mgr);
	/// <summary>
	/// SingleOrDefault yields null when no TutorialUI is active, which the Assert.Null checks rely
	/// on, and throws if more than one is active.
	/// </summary>
	static TutorialUI UI => Engine.FindActive<TutorialUI>().SingleOrDefault();

	[Fact]
	public void FirstLevelTutorialPausesClosesAndChains()
	{
		ToLevel(0);
		Assert.Equal(0, Current);
		Assert.True(InGameMgr.instance.GetPause());
		Assert.True(UI._panel.activeSelf && UI._okButton.activeSelf);
		Run("click TutorialUI.OnClickOkButton", "wait 1");
		Assert.Equal(1, Current);
		Assert.False(InGameMgr.instance.GetPause());
		Assert.True(UI._touchGuide.activeSelf && !UI._panel.activeSelf);
		Run("stick 0 -0.5", "wait 0.1", "stick 0 -1", "wait 0.5");
		Assert.False(Mgr.InProgress());
		Assert.Null(UI);
		Run("stick up", "wait 0.5");
		Assert.Equal(9, InGameMgr.instance.GetHaveArrowCount());
	}

	[Fact]
	public void SecondLevelTutorialClosesWithScreenTap()
	{
		ToLevel(1, 0);
		Assert.Equal(2, Current);
		Assert.True(InGameMgr.instance.GetPause());
		Run("click TutorialUI.OnClickScreen");
		Assert.False(Mgr.InProgress());
		Assert.False(InGameMgr.instance.GetPause());
	}

	[Fact]
	public void ClearedLevelStartsWithoutTutorial()
	{
		ToLevel(0, 0);
		Assert.False(Mgr.InProgress());
		Assert.False(InGameMgr.instance.GetPause());
		Assert.Null(UI);
	}

	[Fact]
	public void EscapePressesOkOnlyWhileWaitingForIt()
	{
		ToLevel(0);
		// While row 0 waits for its OK button, the first Escape acts as that button and advances
		// to row 1.
		Run("key Escape", "wait 1");
		Assert.Equal(1, Current);
		Assert.False(Mgr.WaitOkButton());
		Run("key Escape", "wait 0.5");
		Assert.Equal(1, Current);	// the draw tutorial stays; Escape opened the pause menu
		Assert.True(InGameMgr.instance.GetPause());
	}

	[Fact]
	public void RowsFollowLevelStateAndClearedChain()
	{
		ToLevel(0);
		Run("key Escape", "wait 1");
		// Switches the running tutorial off so that InProgress reflects only the following direct
		// CheckStartInGame calls.
		Mgr.OffTutorial();
		Mgr.CheckStartInGame(5, TutorialData.StartState.Start);	// no row for level 5
		Assert.False(Mgr.InProgress());
		Mgr.CheckStartInGame(1, TutorialData.StartState.TutorialEnd);	// row 2 is a Start row
		Assert.False(Mgr.InProgress());
		DataMgr.Instance.SetClearLevelData(0, 1, 1f);
		// Clearing level 0 marks both row 0 and its chained row 1 complete, but not row 2.
		Assert.True(DataMgr.Instance.TutorialComplete(0) && DataMgr.Instance.TutorialComplete(1));
		Assert.False(DataMgr.Instance.TutorialComplete(2));
	}

	[Fact]
	public void PausingTutorialStopsPlayTime()
	{
		ToLevel(0);
		float time = InGameMgr.instance.GetPlayTime();
		Run("wait 2");
		// Exact equality holds because play time does not advance while the tutorial pauses the
		// game.
		Assert.Equal(time, InGameMgr.instance.GetPlayTime());
		Run("click TutorialUI.OnClickOkButton", "wait 2");
		Assert.True(InGameMgr.instance.GetPlayTime() > time);
	}
}
