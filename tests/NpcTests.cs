/*
 * Drives the game through scripted input lines to check how NPCs behave: the first tests play
 * whole levels, and the later theories set up one rule at a time by placing NPCs, walls or arrows
 * directly. Every test begins with ToLevel, which walks the title screens, marks the earlier
 * levels cleared through DataMgr and enters the level. Shot then aims and releases one arrow with
 * the virtual stick. NPCs are found by their "NPC_i" object names, and private state such as the
 * action controller's _state, the popup fields and the camera shake is read by reflection.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// NPC jobs, each from the host's start through the level layouts of host/Scenes.cs, then the AI's rules.
public class NpcTests : GameTest
{
	// First run to the menu, levels before `level` marked cleared (no skills opened: one arrow per shot), level started.
	void ToLevel(int level)
	{
		// These steps touch the title, close the blood-colour popup and confirm the cartoon, and
		// each wait lets the next scene load before the next click.
		Run("wait 2", "click TitleMgr.OnTouchScreen", "wait 1", "click TitleMgr.OnClickBloodEffectClose", "wait 4",
			"click CartoonCtrl.OnCheck", "wait 3");
		// Marks levels 0 to level-1 as cleared, so ToLevel(3) marks 0, 1 and 2, and ToLevel(0)
		// marks none.
		for (int l = 0; l < level; l++)
		{
			DataMgr.Instance.SetClearLevelData(l, 1, 1f);
			DataMgr.Instance.SaveCompleteLevel(l);
		}
		Run("click MainMenuMgr.GoInGame " + level + " false New", "wait 3");
		// Only level 1 needs a tap on the tutorial screen before play can go on.
		if (level == 1)
			Run("click TutorialUI.OnClickScreen", "wait 0.1");
	}

	// Pull the stick toward (x, y) from a weak pull (so the aim is absolute), hold, let go.
	void Shot(float x = 0f, float y = -1f, float after = 2f)
	{
		// The stick is held 1.5 s before it is let go, so one call takes 1.6 s plus after. For
		// example, Shot(0.419f, -0.908f) passes through (0.1257, -0.2724) before the full pull.
		Run("stick 0 -0.2", "stick " + F(x * 0.3f) + " " + F(y * 0.3f), "wait 0.1", "stick " + F(x) + " " + F(y), "wait 1.5", "stick up",
			"wait " + F(after));
	}

	/// <summary>
	/// Uses the invariant culture so 0.3 is always written "0.3", never "0,3" under a comma-decimal
	/// locale.
	/// </summary>
	static string F(float v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);

	/// <summary>
	/// First throws if no active NPC has that name. Dead NPCs are still returned, which lets the
	/// tests check _isDead.
	/// </summary>
	static NPCCtrl Npc(int i) => Engine.FindActive<NPCCtrl>().First(n => n.name == "NPC_" + i);
	/// <summary>
	/// Reads the private _state of the NPC's action controller and casts it to the NPCState enum.
	/// </summary>
	static NPCCtrl.NPCState State(NPCCtrl npc) =>
		(NPCCtrl.NPCState)typeof(NPCActionCtrl).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(npc._actionCtrl);
	static InGameUIMgr UI => Engine.FindActive<InGameUIMgr>().First();
	/// <summary>
	/// GetField only sees the runtime type's own private fields, not private fields of a base
	/// class. If the field is not found, GetField returns null and the GetValue call throws.
	/// </summary>
	static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	static int Alive => Engine.FindActive<NPCCtrl>().Count(n => !n._isDead);

	// ---------------------------------------------------------------- jobs

	[Fact]
	public void PatrollingNpcSeesChasesAndKillsThePlayer()
	{
		ToLevel(1);
		Run("wait 5");
		Assert.Equal(NPCCtrl.NPCState.Awake, State(Npc(0)));
		Assert.InRange(Npc(0).GetPosition().x, -2.5f, 2.5f);			// 순찰 중 (플레이어는 시야 밖)
		Assert.False(Npc(0).GetAleartLineOfSight());
		Run("wait 6");
		Assert.True(Npc(0).GetAleartLineOfSight());					// 동쪽 끝에서 둘러보다 발견
		// Enum values compare by their underlying numbers, so any state declared at or after Chase
		// passes.
		Assert.True(State(Npc(0)) >= NPCCtrl.NPCState.Chase);
		Run("wait 5");
		// Five seconds after being spotted, the player must be dying and the fail popup must show
		// its dead image.
		Assert.Equal(PlayerCtrl.PlayerDeadState.Dying, InGameMgr.instance.GetPlayerDeadState());
		Assert.Equal(InGameUIMgr.InGamePopupType.Fail_Dead, (InGameUIMgr.InGamePopupType)Field(UI, "_popupType"));
		Assert.True(((GameObject)Field(UI, "_failPopupDeadImg")).activeSelf);
		// Restart boots again from saved data, so no blood-colour step is needed. The fail count
		// of 1 shows that the failure was written to disk.
		Restart("wait 2", "click TitleMgr.OnTouchScreen", "wait 4");
		Assert.Equal(1, DataMgr.Instance.GetFailCount(1));
	}

	[Fact]
	public void KillingAnNpcWakesHearingNpcsThatReactByTheirResponse()
	{
		ToLevel(2);
		// A straight shot kills NPC_0, and NPC_1 starts waking in the same step.
		Shot();
		Assert.True(Npc(0)._isDead);
		Assert.Equal(NPCCtrl.NPCState.Wakening, State(Npc(1)));
		Run("wait 2.5");
		Assert.Equal(NPCCtrl.NPCState.Think, State(Npc(3)));
		Assert.Equal(new Vector3(-3f, 0f, 10f), Npc(3).GetPosition());		// Stop: 그 자리에
		// The third argument is the number of decimal places to round to. Here it is 1, and on the
		// next line it is 0, so any angle rounding to 236 passes.
		Assert.Equal(0f, Npc(3).transform.eulerAngles.y, 1);
		Assert.Equal(236.3f, Npc(2).transform.eulerAngles.y, 0);			// StopAndSee: 죽은 NPC 쪽을 본다
		Assert.True(Npc(1).GetPosition().z < 11f);							// Go: 죽은 NPC 에게 간다
		Run("wait 2");
		// After 4.5 s in all, NPC_1 has come to about z 8.5–9.1.
		Assert.InRange(Npc(1).GetPosition().z, 8.5f, 9.1f);
	}

	[Fact]
	public void BigNpcHornStopsTheFirstFrontalArrowAndALaterArrowKills()
	{
		ToLevel(3);
		HornCtrl horn = Npc(0)._lookTypeEffect.GetComponent<HornCtrl>();
		// The short 0.6 s wait catches the arrow while it is still flying back. Single also
		// requires exactly one active arrow.
		Shot(after: 0.6f);
		Assert.Equal(HornCtrl.HornState.Broken, horn.GetState());
		Assert.False(Npc(0)._isDead);
		Assert.True(Engine.FindActive<ArrowCtrl>().Single().GetCurrentPosition().z < 7f);	// 튕겨 나온다
		Run("wait 1");
		Assert.Equal(NPCCtrl.NPCState.Chase, State(Npc(0)));
		Shot();
		Assert.True(Npc(0)._isDead);
	}

	[Fact]
	public void ExplodingNpcKillsNpcsInRangeAndShakesTheCamera()
	{
		ToLevel(4);
		// Only 0.5 s after the shot, NPC_2 is still alive, so the chained deaths come later than
		// the first kill.
		Shot(after: 0.5f);
		Assert.True(Npc(0)._isDead);
		Assert.False(Npc(2)._isDead);
		Run("wait 1");
		Assert.True(Npc(2)._isDead && Npc(3)._isDead);
		Assert.False(Npc(1)._isDead);
		// Exact float equality. The cast unboxes, so _shakeAmplitude must be a float field.
		Assert.Equal(0.05f, (float)Field(InGameMgr.instance._cameraMgr, "_shakeAmplitude"));	// 폭발 흔들림
		// The effect is taken before the wait because FindActive would no longer return it once it
		// is deactivated.
		NPCExplosionEffect effect = Engine.FindActive<NPCExplosionEffect>().Single();
		Run("wait 2");
		Assert.False(effect.gameObject.activeSelf);		// 풀로 돌아갔다
		Shot(-0.426f, -0.905f, 4f);			// 범위 밖의 NPC_1 (4,0,10)
		Assert.Equal(InGameMgr.InGameState.Complete, InGameMgr.instance.GetInGameState());
	}

	[Fact]
	public void LeaderTeleportsAndResurrectsItsDeadFollower()
	{
		ToLevel(5);
		// Kills NPC_0, the follower, first. The leader then casts, teleports to within 1.6 of (-3,
		// 0, 8) and brings it back.
		Shot(0.419f, -0.908f, 0.5f);			// 왼쪽의 부하
		Assert.True(Npc(0)._isDead);
		Assert.Equal(NPCCtrl.NPCState.Spell, State(Npc(1)));
		Run("wait 1");
		Assert.True(Vector3.Distance(Npc(1).GetPosition(), new Vector3(-3f, 0f, 8f)) < 1.6f);
		Assert.True(Npc(1).NowCasting());
		Run("wait 3");
		Assert.False(Npc(0)._isDead);
		Assert.Equal(NPCCtrl.NPCState.Chase, State(Npc(0)));
		Assert.Equal(-1, Npc(0).GetDeadID());		// 되살아난 NPC 는 죽은 화살 번호를 지운다
	}

	[Fact]
	public void KillingTheLeaderFirstLeavesTheFollowerDead()
	{
		ToLevel(5);
		// The straight shot kills the leader NPC_1 first, so nothing is left to raise NPC_0 after
		// the second shot.
		Shot(after: 3f);
		Assert.True(Npc(1)._isDead);
		Shot(0.419f, -0.908f, 6f);
		Assert.True(Npc(0)._isDead);
		Assert.Equal(InGameMgr.InGameState.Complete, InGameMgr.instance.GetInGameState());
	}

	[Fact]
	public void NpcReachingTheWifeEndsTheLevelAsAFailure()
	{
		ToLevel(6);
		Run("wait 8");
		Assert.Equal(NPCCtrl.NPCState.Attack, State(Npc(1)));
		Assert.Equal(PlayerCtrl.PlayerDeadState.Live, InGameMgr.instance.GetPlayerDeadState());
		// The player is still alive, yet the game is Over and shows the same Fail_Dead popup as a
		// player death.
		Assert.Equal(InGameMgr.InGameState.Over, InGameMgr.instance.GetInGameState());
		Assert.Equal(InGameUIMgr.InGamePopupType.Fail_Dead, (InGameUIMgr.InGamePopupType)Field(UI, "_popupType"));
	}

	// ---------------------------------------------------------------- rules

	// 시작 상태가 Die 인 NPC 는 죽은 채로 시작한다
	[Fact]
	public void NpcStartingInTheDieStateIsDead()
	{
		ToLevel(3);
		// Sets the start state after the level has loaded and calls InitNPC again, so the new
		// state takes effect.
		Npc(1)._startState = NPCCtrl.NPCState.Die;
		Npc(1).InitNPC();
		Run("wait 0.5");
		Assert.True(Npc(1)._isDead);
	}

	// 플레이어는 원점. NPC 를 거리 distance, 플레이어에서 벗어난 각 offAngle 로 세운다.
	[Theory]
	[InlineData(5f, 35f, false, true)]
	[InlineData(5f, -35f, false, true)]
	[InlineData(5f, 45f, false, false)]
	[InlineData(7.9f, 0f, false, true)]
	[InlineData(8.1f, 0f, false, false)]
	[InlineData(5f, 0f, true, false)]
	public void SightSeesThePlayerInsideTheConeAndDistanceUnlessAWallIsBetween(float distance, float offAngle, bool wall, bool seen)
	{
		// The rows bound the sight cone between 35° and 45° to either side, and its range between
		// 7.9 and 8.1.
		ToLevel(1);
		if (wall)
		{
			// For the 5 m row, the wall stands at z 2.5, halfway between them. It is 4 wide and 3
			// high across the line and sits on the BGObject layer.
			GameObject block = new GameObject("Wall");
			block.layer = LayerMask.NameToLayer("BGObject");
			block.transform.position = new Vector3(0f, 1f, 2.5f);
			block.AddComponent<BoxCollider>().size = new Vector3(4f, 3f, 0.2f);
		}
		// A yaw of 180 + offAngle turns the NPC back toward the player. For example, distance 5
		// with offAngle 35 puts it at player + (0, 0, 5) with a yaw of 215.
		Npc(0).SetPositionAndRotation(new Vector3(0f, 0f, distance) + InGameMgr.instance.GetPlayerTransform().position, new Vector3(0f, 180f + offAngle, 0f));
		Assert.Equal(seen, Npc(0).IsSeePlayer());
	}

	[Theory]
	[InlineData(NPCCtrl.NPCResponse.None, 0f, NPCCtrl.NPCState.Awake)]
	[InlineData(NPCCtrl.NPCResponse.Resurrection, 0f, NPCCtrl.NPCState.Spell)]	// 생각하지 않고 죽은 NPC 를 되살린다
	[InlineData(NPCCtrl.NPCResponse.Go, 7f, NPCCtrl.NPCState.Sleep)]		// 10 m 밖은 듣지 못한다
	public void HearingNpcWakesOnlyInRangeAndThinksOnlyWhenItsResponseSaysSo(NPCCtrl.NPCResponse response, float away, NPCCtrl.NPCState after)
	{
		ToLevel(2);
		Npc(1)._npcResponse = response;
		// Moving NPC_1 7 m further along z takes it out of hearing in the Go row.
		Npc(1).SetPosition(Npc(1).GetPosition() + new Vector3(0f, 0f, away));
		Npc(2)._npcSense = NPCCtrl.NPCSense.Sight;
		// Kills NPC_0 directly with SetDie instead of with an arrow, so no shot interferes.
		Npc(0).SetDie(Vector3.zero, -1);
		Run("wait 2.2");
		Assert.Equal(after, State(Npc(1)));
		Assert.Equal(NPCCtrl.NPCState.Sleep, State(Npc(2)));		// 시각만 있는 NPC 는 듣지 못한다
	}

	// 6 단계: 아내 (0,0,3). 아내를 (5,0,3) 으로 옮기면 아내를 쫓는 NPC 는 x 가 커진다.
	[Theory]
	[InlineData(6, true, true)]
	[InlineData(6, false, false)]
	[InlineData(3, true, false)]		// 아내가 없는 단계는 플레이어를 쫓는다
	public void ChaseGoesForTheWifeOnlyWhenTheNpcChasesHerAndSheIsThere(int level, bool chaseWife, bool toWife)
	{
		ToLevel(level);
		if (level == 6)
			GameObject.Find("Wife").transform.position = new Vector3(5f, 0f, 3f);
		Npc(1)._chaseWife = chaseWife;
		Npc(1).StartChase();
		Run("wait 3");
		Assert.Equal(toWife, Npc(1).GetPosition().x > 1f);
		Assert.True(Npc(1).GetPosition().z < 10f);
	}

	// 큰 NPC (0,0,8) 는 -z 를 본다, 뿔은 (0,1.8,7.7). 화살의 위치와 진행 방향(y 각)
	[Theory]
	[InlineData(0.3f, 3f, 0f, true, true)]
	[InlineData(0.8f, 3f, 0f, true, false)]
	[InlineData(-2.9f, 3f, 30f, true, true)]
	[InlineData(-4f, 7.7f, 90f, false, true)]
	public void HornTakesOnlyArrowsFromTheFrontOnItsLine(float x, float z, float yaw, bool forward, bool side)
	{
		ToLevel(3);
		HornCtrl horn = Npc(0)._lookTypeEffect.GetComponent<HornCtrl>();
		GameObject go = new GameObject("TestArrow");
		// The object is kept inactive so the ArrowCtrl added to it gets no Awake or OnEnable. Only
		// its transform is read by the horn checks.
		go.SetActive(false);
		go.transform.position = new Vector3(x, 1.3f, z);
		go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
		ArrowCtrl arrow = go.AddComponent<ArrowCtrl>();
		// In the third row, the arrow travels (0.5, 0.866) per unit. From (-2.9, 3) it covers 4.7
		// in z and reaches x ≈ -0.19 at the horn, which puts it on both lines.
		Assert.Equal(forward, horn.GetArrowInForwardHornLine(arrow));
		Assert.Equal(side, horn.GetArrowInSideHornLine(arrow));
	}

	// 폭발 NPC (0,0,8), 범위 3. NPC_2 를 중심에서 distance 만큼 옆에 둔다 (벽은 그 사이)
	[Theory]
	[InlineData(2.9f, false, true)]
	[InlineData(3.5f, false, false)]
	[InlineData(2.5f, true, false)]
	public void ExplosionKillsNpcsWithinRangeAndAClearLine(float distance, bool wall, bool dies)
	{
		ToLevel(4);
		// NPC_2 is placed beside the exploding NPC at the same z. For example, distance 2.9 puts
		// it at (-2.9, 0, 8).
		Npc(2).SetPosition(new Vector3(-distance, 0f, 8f));
		if (wall)
		{
			GameObject block = new GameObject("Wall");
			block.layer = LayerMask.NameToLayer("BGObject");
			// The wall at x -1.2 is thin in x and 3 deep in z, so it crosses the line from (0, 0,
			// 8) to NPC_2.
			block.transform.position = new Vector3(-1.2f, 1f, 8f);
			block.AddComponent<BoxCollider>().size = new Vector3(0.2f, 3f, 3f);
		}
		// The explosion is called directly, with no wait, so the deaths happen within this call.
		InGameMgr.instance.AddExplosionForce(1000f, Npc(0).GetPosition(), Npc(0).GetExplosionRange(), 100);
		Assert.Equal(dies, Npc(2)._isDead);
		// The player must stay alive, so the explosion has to spare the player.
		Assert.Equal(PlayerCtrl.PlayerDeadState.Live, InGameMgr.instance.GetPlayerDeadState());
	}
}
