/*
 * Checks the title scene and its helpers. A first run writes the save files and asks for a blood
 * colour, while a later touch fades to the main menu. Escape toggles the exit popup, and OK quits.
 * Save data round-trips, while a file of another version leaves defaults. Fader runs its queued
 * steps in order across scene loads, and UIMovingCtrl calls its end notices once.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

public class TitleTests : GameTest
{
	static TitleMgr Title => Engine.FindActive<TitleMgr>().First();

	[Fact]
	public void EnterGame_FirstRunAsksBloodColour_LaterRunFadesToMainMenu()
	{
		// The three save files already exist while the blood-colour popup is still open.
		Run("wait 1", "click TitleMgr.OnTouchScreen", "wait 1");
		Assert.True(Title._selectBloodEffectPopup.activeSelf);
		foreach (string file in new[] { "GD.dat", "NOD.dat", "PD.dat" })
			Assert.True(File.Exists(Path.Combine(DataDir, "persistent", file)), file);

		Restart("wait 1");
		Assert.False(DataMgr.Instance.GetIsFirstRun());
		// 로고 발사 후 0.8초 쉬고 1초 페이드 인이 끝나야 씬이 바뀐다
		Assert.DoesNotContain("scene scMainMenu", Run("click TitleMgr.OnTouchScreen", "wait 1.5"));
		// 1.5 + 0.7 s puts the scene change between 1.5 and 2.2 s after the touch.
		Assert.Contains("scene scMainMenu", Run("wait 0.7"));
	}

	[Fact]
	public void BloodColour_ChoiceIsSavedAndCartoonFollows()
	{
		Run("wait 1", "click TitleMgr.OnTouchScreen", "click TitleMgr.OnClickBloodEffectBlack");
		string output = Run("click TitleMgr.OnClickBloodEffectClose", "wait 3");
		Assert.Contains("scene scCartoon", output);

		Restart("wait 1");
		// Choosing black is saved as a false blood-effect flag.
		Assert.False(DataMgr.Instance.GetBloodEffectFlag());
	}

	[Fact]
	public void ExitPopup_EscapeTogglesIt_OkQuits()
	{
		Run("wait 1", "key Escape");
		Assert.True(Title._exitPopup.activeSelf);
		Run("key Escape");
		Assert.True(Title._exitPopup.activeSelf);   // 닫히는 애니메이션이 끝나야 꺼진다
		Run("wait 1");
		Assert.False(Title._exitPopup.activeSelf);

		Run("key Escape", "click TitleMgr.OnClickExitCancel", "wait 1");
		Assert.False(Title._exitPopup.activeSelf);
		// OK on the popup makes the host report "quit" and sets IsQuit.
		Assert.Contains("quit", Run("key Escape", "click TitleMgr.OnClickExitOK"));
		Assert.True(Engine.IsQuit);
	}

	[Fact]
	public void SaveFile_RoundTripAndVersionCheck()
	{
		Run("wait 1");
		FileSaveData data = new FileSaveData(3);
		data.LoadAllData();
		data.SetLasteClearLevel(1);
		data._arrLevelPlayData[1]._nUseArrowCount.SetValue(4);
		data.SetBloodEffectFlag(false);
		data.SaveAllGameData();
		data.SaveOptionData();

		FileSaveData loaded = new FileSaveData(3);
		loaded.LoadAllData();
		Assert.Equal(4, loaded._arrLevelPlayData[1]._nUseArrowCount.GetValue());
		Assert.False(loaded.GetBloodEffectFlag());

		// 버전이 다른 파일은 읽지 않고 초기값을 유지한다
		using (FileStream stream = new FileStream(Path.Combine(DataDir, "persistent", "GD.dat"), FileMode.Create))
		using (DES des = DES.Create())
		{
			// DES needs an 8-byte key and IV, and the same bytes serve as both here.
			des.Key = des.IV = Encoding.ASCII.GetBytes("loktar12");
			using (BinaryWriter writer = new BinaryWriter(new CryptoStream(stream, des.CreateEncryptor(), CryptoStreamMode.Write)))
			{
				// The version written is one above the current one, followed by 64 ints of 1.
				// Loading keeps the count at 0, so the data after the version is not read.
				writer.Write(GameVersion._nGameDataFileVersion + 1);
				for (int i = 0; i < 64; i++)
					writer.Write(1);
			}
		}
		FileSaveData old = new FileSaveData(3);
		old.LoadGameData();
		Assert.Equal(0, old._arrLevelPlayData[1]._nUseArrowCount.GetValue());
		Assert.False(old.GetIsFirstRun());
	}

	[Fact]
	public void Fader_RunsItsQueueInOrder_AcrossSceneLoads()
	{
		Run("wait 1");
		// Pause 1 + fade-in 1 puts the first load between 1.8 and 2.3 s. The fade-out in the new
		// scene then puts the second load between 2.8 and 3.4 s.
		Fader.Instance.Pause(1f).FadeIn(1f).LoadLevel("scCartoon").FadeOut(1f).LoadLevel("scMainMenu");
		Assert.DoesNotContain("scene sc", Run("wait 1.8"));
		Assert.Contains("scene scCartoon", Run("wait 0.5"));
		Assert.DoesNotContain("scene sc", Run("wait 0.5"));   // 새 씬에서 걷힘이 끝나야 다음 로드
		Assert.Contains("scene scMainMenu", Run("wait 0.6"));
	}

	[Fact]
	public void UIMovingCtrl_EndNoticesFireOnceAtTheEnd_RemovedOnesNoMore()
	{
		Run("wait 1");
		// Created with a RectTransform because the end position is read as anchoredPosition3D.
		UIMovingCtrl ctrl = new GameObject("Moving", typeof(RectTransform)).AddComponent<UIMovingCtrl>();
		ctrl._positionList = new[] { Vector3.zero, new Vector3(100f, 0f, 0f) };
		int scaled = 0, moved = 0;
		UIMovingCtrl.NoticeScaleEnd onScale = () => scaled++;
		ctrl.AddNoticeScaleEnd(onScale);
		ctrl.AddNoticeMovingEnd(() => moved++);
		ctrl.StartScale(1, 0f, 0f, 0f);
		ctrl.StartMove(1, 0.5f, 0f, 0f);
		Run("wait 0.6");
		Assert.Equal((1, 0), (scaled, moved));   // 크기 0.4초는 끝, 이동은 0.5초 기다린 뒤 0.5초
		Run("wait 1");
		Assert.Equal((1, 1), (scaled, moved));
		Assert.Equal(new Vector3(100f, 0f, 0f), ((RectTransform)ctrl.transform).anchoredPosition3D);

		// The same delegate instance kept in onScale is passed, so the removal matches the one
		// added.
		ctrl.DeleteNoticeScaleEnd(onScale);
		ctrl.StartScale(0, 0f, 0f, 0f);
		Run("wait 1");
		Assert.Equal(1, scaled);
		Assert.Equal(0, ctrl.GetCurrentScaleIdx());
	}
}
