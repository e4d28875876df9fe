/*
 * Holds the game's static tables and the player's save state and answers queries about them: stage
 * records and stars, scores and ranks, experience and levels, skins and shop items, and skill
 * levels. InitDataMgr must run first; it loads the tables, builds the per-type skill lists, opens
 * the save data and derives each skill level, and does nothing when called again. Most setters
 * only change the loaded save data; the Save methods and SetNoAds pass it to FileSaveData's save
 * calls. Skill levels are cached and recomputed by CheckSkillLevel, which ResetFileSaveData and
 * ChangeSelectSkillInClearLevel call themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 게임 데이터 관리 (테이블, 저장 데이터, 다국어, 리플레이)
public class DataMgr : Singleton<DataMgr>
{
	//==================================================
	public enum ClearLevelNewRecordType
	{
		None = 0,
		Arrow,		// 화살 기록 갱신
		Time,		// 시간 기록 갱신
		New,		// 첫 클리어
		All,		// 화살, 시간 모두 갱신
	}

	// 게임 설정 테이블 인덱스
	public enum GameSetting
	{
		ArrowScoreMax = 1,			// 화살 점수 최대값
		ArrowScorePerArrow = 2,		// 화살 하나당 감점
		TimeScoreMax = 3,			// 시간 점수 최대값
		TimeScorePerSecond = 4,		// 1초당 감점
		ModeClearExp = 5,			// 방어, 과녁 모드 경험치
		/// <summary>
		/// GetGameSettingData indexes the settings array with these numbers directly, so they must
		/// stay in step with the table's rows.
		/// </summary>
		ContinueArrowCount = 14,
		DefenceArrowCount = 15,
	}

	public struct SkillOpenInfo
	{
		public bool levelUp;
		public int skillType;
		public int skillLevel;
	}

	// 테이블 한 줄
	public struct LevelData
	{
		public int		maxArrow;
		public int		starArrow;		// 별 조건: 사용 화살 수 이하
		public int		starSeconds;	// 별 조건: 플레이 시간(초) 이하
		public int		newMobIcon;
		public int		version;
		public string	sceneName;
		public int		firstClearExp;
		public int		clearExp;
	}

	public struct SkillData
	{
		public int		skillType;
		public int		skillLevel;
		public int		openLevel;		// -1 = 스킬 페이지에 없음
		public float	activeTime;
		public float	coolTime;
		public float	activeDelayTime;
		public float	slowRatio;
		public int		multiShotCount;
		public float	multiShotAngle;
		public int		penetrateMax;
		public int		penetrateMaxSpread;
	}

	public struct SkinData
	{
		public string	productId;
		public int		nameKey;
		public string	priceText;
		public bool		isEvent;
		public int		eventTextKey;
		public string	eventOpt1;
		public string	eventOpt2;
	}

	//==================================================
	public static string _defenceSceneName = "scDefence_2";
	public static string _targetRangeSceneName = "scTarget_1";

	/// <summary>
	/// NoAds checks only for the bought value, so any other stored value, including this initial
	/// one, means ads are shown.
	/// </summary>
	private const int _removeAdsProductNoAds = 333;		// 광고 있음 (FileSaveData 초기값)
	private const int _removeAdsProductBought = 777;	// 광고 제거 구매
	private const string _removeAdsProductID = "removeAds";

	public MultiLanguageMgr _multiLangMgr;
	public ReplayDataMgr _replayDataMgr;

	private FileSaveData _fileSaveData;

	private bool _isLoaded = false;

	private LevelData[] _levelData;
	private SkillData[] _skillData;
	private SkinData[] _skinData;
	private int[] _gameSettingData;
	private int[] _pcLevelExp;
	private int[] _defenceRankScore;
	private int[] _storyRankScore;
	private int[] _defenceMobScore;

	private List<SkillData>[] _skillDataWithType;	// 스킬 타입별, 스킬 레벨 순
	private List<int> _skillOpenLevelList;			// 스킬이 열리는 레벨 (오름차순, 중복 없음)
	private int[] _skillLevel = new int[(int)InGameMgr.SkillType.EndIdx];

	/// <summary>
	/// -1 means no level has been picked; GetCurrentLevel then resolves to the level after the last
	/// clear.
	/// </summary>
	private int _currentLevel = -1;
	private int _inGamePlayCount = 0;

	//==================================================
	public void InitDataMgr()
	{
		// Later calls return without touching the tables or the save state.
		if (_isLoaded == false)
		{
			ResourceTableData.LoadLevelData(ref _levelData);
			ResourceTableData.LoadSkillData(ref _skillData);
			ResourceTableData.LoadSkinData(ref _skinData);
			ResourceTableData.LoadGameSettingData(ref _gameSettingData);
			ResourceTableData.LoadPCLevelExpData(ref _pcLevelExp);
			ResourceTableData.LoadDefenceRankData(ref _defenceRankScore);
			ResourceTableData.LoadStoryRankData(ref _storyRankScore);
			ResourceTableData.LoadDefenceMobScoreData(ref _defenceMobScore);
			// Needs _skillData from the load above.
			InitSkillTable();

			_multiLangMgr = new MultiLanguageMgr();

			// The level table's row count sizes the per-level save and replay arrays, so
			// _levelData must be loaded before both.
			_fileSaveData = new FileSaveData(_levelData.Length, 1, 1);
			_fileSaveData.LoadAllData();

			_replayDataMgr = new ReplayDataMgr(_levelData.Length);

			// Runs last because it reads both the skill lists and the loaded save data.
			CheckSkillLevel();

			_isLoaded = true;
		}
	}

	public bool IsLoaded()
	{
		return _isLoaded;
	}

	public bool GetIsFirstRun()
	{
		return _fileSaveData.GetIsFirstRun();
	}

	public void ResetFileSaveData()
	{
		// The old files are deleted and a fresh FileSaveData is loaded, so records, options and
		// skill choices start over from what LoadAllData gives.
		_fileSaveData.DeleteAllSaveFile();

		_fileSaveData = new FileSaveData(_levelData.Length, 1, 1);
		_fileSaveData.LoadAllData();

		// The picked level and the cached skill levels depend on the old progress, so both are
		// reset here.
		_currentLevel = -1;
		CheckSkillLevel();
	}

	//==================================================
	// 옵션
	public bool GetBGMFlag()
	{
		return _fileSaveData.GetBGMFlag();
	}

	public bool SwitchBGMFlag()
	{
		// Toggles the flag in memory and returns the new value; SaveOption writes it out.
		_fileSaveData.SetBGMFlag(!_fileSaveData.GetBGMFlag());
		return _fileSaveData.GetBGMFlag();
	}

	public bool GetFXFlag()
	{
		return _fileSaveData.GetFXFlag();
	}

	public bool SwitchFXFlag()
	{
		_fileSaveData.SetFXFlag(!_fileSaveData.GetFXFlag());
		return _fileSaveData.GetFXFlag();
	}

	public bool GetShadowFlag()
	{
		return _fileSaveData.GetShadowFlag();
	}

	public bool SwitchShadowFlag()
	{
		_fileSaveData.SetShadowFlag(!_fileSaveData.GetShadowFlag());
		return _fileSaveData.GetShadowFlag();
	}

	public bool GetBloodEffectFlag()
	{
		return _fileSaveData.GetBloodEffectFlag();
	}

	public void SetBloodEffectFlag(bool flag)
	{
		_fileSaveData.SetBloodEffectFlag(flag);
	}

	public float GetJosystickSensitivity()
	{
		return _fileSaveData.GetJoystickSensitivity();
	}

	public void SetJoystickSensitivity(float s)
	{
		_fileSaveData.SetJoystickSensitivity(s);
	}

	public float GetJoystickScale()
	{
		return _fileSaveData.GetJoystickScale();
	}

	public void SetJoystickScale(float s)
	{
		_fileSaveData.SetJoystickScale(s);
	}

	public void SaveOption()
	{
		_fileSaveData.SaveOptionData();
	}

	public bool GetShowReviewPopup()
	{
		return _fileSaveData.GetReviewPopupShow();
	}

	public void SaveShowReviewPopup()
	{
		_fileSaveData.ShowReviewPopup();
	}

	public bool NoAds()
	{
		return _fileSaveData.GetNoAds() == _removeAdsProductBought;
	}

	public void SetNoAds(bool flag)
	{
		// Unlike the other option setters this one saves right away.
		_fileSaveData.SetNoAds(flag ? _removeAdsProductBought : _removeAdsProductNoAds);
		_fileSaveData.SaveOptionData();
	}

	public int GetLastViewMainMenuDefenceRank()
	{
		return _fileSaveData.GetLastViewDefenceRank();
	}

	public int GetLastViewMainmenuStoryRank()
	{
		return _fileSaveData.GetLastViewStoryRank();
	}

	public bool ChangedMainMenuDefenceMedal()
	{
		// A medal counts as changed while the rank last stored by RefleshModeMedalViewInfo differs
		// from the current one; calling that method stores the current ranks.
		return _fileSaveData.GetLastViewDefenceRank() != GetDefenceRank(-1);
	}

	public bool ChangedMainMenuStoryMedal()
	{
		return _fileSaveData.GetLastViewStoryRank() != GetStoryRank(-1);
	}

	public void RefleshModeMedalViewInfo()
	{
		_fileSaveData.ModeRankView(GetDefenceRank(-1), GetStoryRank(-1));
	}

	//==================================================
	// 캐릭터, 스킨
	public int GetPCLevel()
	{
		return _fileSaveData._pcData._nLevel.GetValue();
	}

	public int GetPCExp()
	{
		return _fileSaveData._pcData._nExp.GetValue();
	}

	public void AddExp(int exp)
	{
		int level = _fileSaveData._pcData._nLevel.GetValue();
		exp += _fileSaveData._pcData._nExp.GetValue();

		// Leftover experience carries over levels: at level 3 with 50 exp, adding 120 against
		// thresholds 100 (level 3) and 150 (level 4) gives 170, then 70 at level 4.
		while (exp >= GetLevelUpExpWithLevel(level))
		{
			exp -= GetLevelUpExpWithLevel(level);
			level++;
		}

		_fileSaveData._pcData._nLevel.SetValue(level);
		_fileSaveData._pcData._nExp.SetValue(exp);
	}

	// 테이블보다 높은 레벨은 마지막 줄의 값
	public int GetLevelUpExpWithLevel(int level)
	{
		// Levels past the table reuse the last row: with 30 rows, level 45 reads index 29.
		return _pcLevelExp[Math.Min(level, _pcLevelExp.Length - 1)];
	}

	public int GetGameClearExp(InGameMgr.InGameMode mode, int level, bool firstClear)
	{
		if (mode == InGameMgr.InGameMode.Story)
		{
			// Story mode pays per level, more on the first clear; other modes share one setting
			// value and ignore level.
			return firstClear ? _levelData[level].firstClearExp : _levelData[level].clearExp;
		}

		return GetGameSettingData((int)GameSetting.ModeClearExp);
	}

	public void SavePlayerData()
	{
		_fileSaveData.SavePlayerData();
	}

	public int GetSelectedSkin()
	{
		return _fileSaveData._pcData._selectedSkinIdx.GetValue();
	}

	public void SetSelectedSkinIdx(int skinIdx)
	{
		_fileSaveData._pcData._selectedSkinIdx.SetValue(skinIdx);
	}

	public bool GetSkinOpen(int skinIdx)
	{
		// Linear search over the owned list; AddSkinOpen relies on it to keep the list free of
		// duplicates.
		for (int i = 0; i < _fileSaveData._pcData._openSkinList.Count; i++)
		{
			if (_fileSaveData._pcData._openSkinList[i].GetValue() == skinIdx)
				return true;
		}

		return false;
	}

	public void AddSkinOpen(int skinIdx)
	{
		if (GetSkinOpen(skinIdx) == false)
		{
			// Only the in-memory list changes; SetOpenIAPItem calls SavePlayerData afterwards.
			_fileSaveData._pcData._openSkinList.Add(new SInt(skinIdx));
		}
	}

	//==================================================
	// 스테이지 (방어 -1, 과녁 -2 레벨은 테이블에 없음)
	public int GetMaxLevel()
	{
		return _levelData.Length - 1;
	}

	public int GetCurrentLevel()
	{
		if (_currentLevel < 0)
		{
			// Example: last clear level 4 and max level 9 give 5; once the last level is cleared
			// it stays at 9.
			return Math.Min(GetLastClearLevel() + 1, GetMaxLevel());
		}

		return _currentLevel;
	}

	public void SetCurrentLevel(int level)
	{
		_currentLevel = level;
	}

	public bool SetCurrentLevelNext()
	{
		// GetCurrentLevel resolves an unpicked level first, so from an unpicked state the next
		// level is last clear + 2. At the last level it returns false and leaves the level
		// unchanged.
		if (GetCurrentLevel() < GetMaxLevel())
		{
			_currentLevel = GetCurrentLevel() + 1;
			return true;
		}

		return false;
	}

	public string GetInGameSceneName()
	{
		return _levelData[GetCurrentLevel()].sceneName;
	}

	public int GetLastClearLevel()
	{
		return _fileSaveData._levelPlayDataHead._nLastClearLevel.GetValue();
	}

	public FileSaveData.StageState GetLevelClearState(int level)
	{
		return (FileSaveData.StageState)_fileSaveData._arrLevelPlayData[level]._nStageState.GetValue();
	}

	public int GetMaxArrowCountInLevel(int level)
	{
		// level is compared with the InGameMode values, so the two modes without a table row are
		// answered before the table lookup.
		if (level == (int)InGameMgr.InGameMode.Defence)
		{
			return GetGameSettingData((int)GameSetting.DefenceArrowCount);
		}
		else if (level == (int)InGameMgr.InGameMode.TargetRange)
		{
			return 30;
		}

		return _levelData[level].maxArrow;
	}

	public int GetUseArrow(int level)
	{
		return _fileSaveData._arrLevelPlayData[level]._nUseArrowCount.GetValue();
	}

	public float GetClearTime(int level)
	{
		return _fileSaveData._arrLevelPlayData[level]._fClearTime.GetValue();
	}

	public int GetStageStarCount(int level)
	{
		return _fileSaveData._arrLevelPlayData[level]._nStarCount.GetValue();
	}

	public int GetStageStarSum()
	{
		int sum = 0;
		for (int i = 0; i < _fileSaveData._arrLevelPlayData.Length; i++)
		{
			sum += _fileSaveData._arrLevelPlayData[i]._nStarCount.GetValue();
		}

		return sum;
	}

	public int GetStageStarMax()
	{
		// Each level gives at most three stars: one for clearing plus the two from
		// GetStageAddStarCount.
		return 3 * _levelData.Length;
	}

	public int GetStageStarConditionUseArrowCount(int level)
	{
		return _levelData[level].starArrow;
	}

	public int GetStageStarConditionPlaySecond(int level)
	{
		// Negative levels have no row, so their time goal is 0 seconds.
		if (level < 0)
			return 0;

		return _levelData[level].starSeconds;
	}

	// 클리어 별 외의 추가 별 (0 ~ 2)
	public int GetStageAddStarCount(int level, int useArrow, float playTime)
	{
		int count = 0;
		// Both bounds are inclusive: with starArrow 10 and starSeconds 60, a clear using 9 arrows
		// in 75 seconds earns one extra star.
		if (useArrow <= GetStageStarConditionUseArrowCount(level))
			count++;
		if (playTime <= GetStageStarConditionPlaySecond(level))
			count++;

		return count;
	}

	public int GetStageNewMobType(int level)
	{
		return _levelData[level].newMobIcon;
	}

	public int GetStageVersion(int level)
	{
		return _levelData[level].version;
	}

	public ClearLevelNewRecordType SetClearLevelData(int level, int useArrow, float clearTime)
	{
		ClearLevelNewRecordType recordType = ClearLevelNewRecordType.None;
		LevelPlayData data = _fileSaveData._arrLevelPlayData[level];

		// A level not yet in Clear state stores both results as they are and reports New, whatever
		// their values.
		if (data._nStageState.GetValue() != (int)FileSaveData.StageState.Clear)
		{
			recordType = ClearLevelNewRecordType.New;
			data._nUseArrowCount.SetValue(useArrow);
			data._fClearTime.SetValue(clearTime);
		}
		else
		{
			// Only strictly better results count, so ties report None. Each record is updated on
			// its own: a faster run that used more arrows keeps the old arrow count and reports
			// Time.
			bool arrowRecord = useArrow < data._nUseArrowCount.GetValue();
			bool timeRecord = clearTime < data._fClearTime.GetValue();

			if (arrowRecord && timeRecord)
				recordType = ClearLevelNewRecordType.All;
			else if (arrowRecord)
				recordType = ClearLevelNewRecordType.Arrow;
			else if (timeRecord)
				recordType = ClearLevelNewRecordType.Time;

			if (arrowRecord)
				data._nUseArrowCount.SetValue(useArrow);
			if (timeRecord)
				data._fClearTime.SetValue(clearTime);
		}

		// This run's stars can only raise the saved count, e.g. a 1-star run after a 3-star record
		// keeps 3.
		int starCount = 1 + GetStageAddStarCount(level, useArrow, clearTime);
		if (starCount > data._nStarCount.GetValue())
		{
			data._nStarCount.SetValue(starCount);
		}

		data._nStageState.SetValue((int)FileSaveData.StageState.Clear);
		// Stores the edited copy back into the array, which matters when LevelPlayData is a value
		// type.
		_fileSaveData._arrLevelPlayData[level] = data;
		// The cleared level is passed on as it is; this method does not compare it with the saved
		// last clear level.
		_fileSaveData.SetLasteClearLevel(level);

		return recordType;
	}

	// 방어, 과녁 모드(-1, -2)도 저장 파일은 하나
	public void SaveCompleteLevel(int level)
	{
		_fileSaveData.SaveAllGameData();
	}

	public int GetFailCount(int level)
	{
		return _fileSaveData._arrLevelPlayData[level]._nFailCount.GetValue();
	}

	public int GetCancelCount(int level)
	{
		return _fileSaveData._arrLevelPlayData[level]._nCancelCount.GetValue();
	}

	public int GetFailCancelSum(int level)
	{
		return _fileSaveData._arrLevelPlayData[level]._nFailCancelCountSum.GetValue();
	}

	public void AddFailCount(int level)
	{
		_fileSaveData._arrLevelPlayData[level]._nFailCount.SetValue(GetFailCount(level) + 1);
		// The sum rises with every fail and cancel and is cleared only by ResetFailCancelSum,
		// while ResetFailCancelCount clears the two separate counts and leaves the sum.
		_fileSaveData._arrLevelPlayData[level]._nFailCancelCountSum.SetValue(GetFailCancelSum(level) + 1);
	}

	public void AddCancelCount(int level)
	{
		_fileSaveData._arrLevelPlayData[level]._nCancelCount.SetValue(GetCancelCount(level) + 1);
		_fileSaveData._arrLevelPlayData[level]._nFailCancelCountSum.SetValue(GetFailCancelSum(level) + 1);
	}

	public void ResetFailCancelCount(int level)
	{
		_fileSaveData._arrLevelPlayData[level]._nFailCount.SetValue(0);
		_fileSaveData._arrLevelPlayData[level]._nCancelCount.SetValue(0);
	}

	public void ResetFailCancelSum(int level)
	{
		_fileSaveData._arrLevelPlayData[level]._nFailCancelCountSum.SetValue(0);
	}

	public void CheckLevelClearCount()
	{
		// Levels are 0-based, so last clear level + 1 is the number cleared and max level + 1 is
		// the number of levels.
		MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.LevelClearCount, GetLastClearLevel() + 1, GetMaxLevel() + 1);
		MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.LevelPerfectCount, GetStageStarSum(), GetStageStarMax());
	}

	public void AddInGamePlayCount()
	{
		_inGamePlayCount++;
	}

	public int GetInGamePlayCount()
	{
		return _inGamePlayCount;
	}

	public void InitInGamePlayCount()
	{
		_inGamePlayCount = 0;
	}

	//==================================================
	// 점수, 등급
	public int GetArrowScore(int useArrow)
	{
		// Example with made-up settings: max 1000 and 50 per arrow give 600 for 8 arrows, and 0
		// rather than -250 for 25.
		return Math.Max(0, GetGameSettingData((int)GameSetting.ArrowScoreMax) - GetGameSettingData((int)GameSetting.ArrowScorePerArrow) * useArrow);
	}

	public int GetTimeScore(float clearTime)
	{
		// The per-second penalty is multiplied by the fractional time and then truncated: 10 per
		// second over 12.37 s removes 123 points.
		return Math.Max(0, GetGameSettingData((int)GameSetting.TimeScoreMax) - (int)(GetGameSettingData((int)GameSetting.TimeScorePerSecond) * clearTime));
	}

	// 클리어한 레벨의 최고 기록 점수 합
	public int GetTotalScore(int startLevel)
	{
		int score = 0;
		// Uses each level's best saved arrow count and time, and skips levels not in Clear state.
		for (int i = startLevel; i < _fileSaveData._arrLevelPlayData.Length; i++)
		{
			if (GetLevelClearState(i) == FileSaveData.StageState.Clear)
			{
				score += GetArrowScore(GetUseArrow(i)) + GetTimeScore(GetClearTime(i));
			}
		}

		return score;
	}

	private int GetRank(int[] rankScore, int score)
	{
		int rank = 0;
		// Returns the highest index whose threshold is at or below the score, or 0 if none is:
		// thresholds [0, 100, 300] and score 150 give 1.
		for (int i = 0; i < rankScore.Length; i++)
		{
			if (rankScore[i] <= score)
				rank = i;
		}

		return rank;
	}

	public int GetStoryRank(int score = -1)
	{
		// -1 means use the story total from level 0 on.
		if (score == -1)
			score = GetTotalScore(0);

		return GetRank(_storyRankScore, score);
	}

	public int GetStoryRankCount()
	{
		return _storyRankScore.Length;
	}

	public int GetStoryRankScore(int rank)
	{
		return _storyRankScore[rank];
	}

	public int GetDefenceRank(int score = -1)
	{
		if (score == -1)
			score = GetDefenceLevelScore(0);

		return GetRank(_defenceRankScore, score);
	}

	public int GetDefenceRankCount()
	{
		return _defenceRankScore.Length;
	}

	public int GetDefenceRankScore(int rank)
	{
		return _defenceRankScore[rank];
	}

	//==================================================
	// 방어, 과녁 모드
	public int GetDefenceLevelScore(int idx)
	{
		return _fileSaveData._arrDefencePlayData[idx]._nScore.GetValue();
	}

	public ClearLevelNewRecordType SetDefenceLevelBestScore(int idx, int score)
	{
		return SetModeBestScore(_fileSaveData._arrDefencePlayData, idx, score);
	}

	public int GetTargetRangeScore(int idx)
	{
		return _fileSaveData._arrTargetRangePlayData[idx]._nScore.GetValue();
	}

	public ClearLevelNewRecordType SetTargetRangeLevelBestScore(int idx, int score)
	{
		return SetModeBestScore(_fileSaveData._arrTargetRangePlayData, idx, score);
	}

	private ClearLevelNewRecordType SetModeBestScore(ModePlayData[] arrData, int idx, int score)
	{
		// Only a strictly higher score is stored; it also marks the slot cleared and is reported
		// as New.
		if (score > arrData[idx]._nScore.GetValue())
		{
			arrData[idx]._nScore.SetValue(score);
			arrData[idx]._nStageState.SetValue((int)FileSaveData.StageState.Clear);
			return ClearLevelNewRecordType.New;
		}

		return ClearLevelNewRecordType.None;
	}

	public int GetDefenceMobScore(int mobType)
	{
		return _defenceMobScore[mobType];
	}

	//==================================================
	public int GetGameSettingData(int idx)
	{
		return _gameSettingData[idx];
	}

	//==================================================
	// 스킬
	private void InitSkillTable()
	{
		int typeCount = 0;
		for (int i = 0; i < _skillData.Length; i++)
		{
			// The type count is one more than the highest skillType in the table, so every type
			// number up to it gets a list, even one with no rows.
			typeCount = Math.Max(typeCount, _skillData[i].skillType + 1);
		}

		_skillDataWithType = new List<SkillData>[typeCount];
		for (int i = 0; i < typeCount; i++)
		{
			_skillDataWithType[i] = new List<SkillData>();
		}

		_skillOpenLevelList = new List<int>();
		for (int i = 0; i < _skillData.Length; i++)
		{
			_skillDataWithType[_skillData[i].skillType].Add(_skillData[i]);

			// Rows with openLevel -1 stay out of the open list; the Contains check keeps each
			// level once.
			if (_skillData[i].openLevel > -1 && _skillOpenLevelList.Contains(_skillData[i].openLevel) == false)
			{
				_skillOpenLevelList.Add(_skillData[i].openLevel);
			}
		}

		for (int i = 0; i < typeCount; i++)
		{
			// After sorting, a row's position in its type list is its skill level, which
			// GetSkillData indexes by.
			_skillDataWithType[i].Sort((a, b) => a.skillLevel.CompareTo(b.skillLevel));
		}
		_skillOpenLevelList.Sort();
	}

	// 스킬 타입의 해당 스킬 레벨 정보 (보유하지 않은 스킬은 첫 레벨)
	private SkillData GetSkillData(InGameMgr.SkillType type, int level)
	{
		return _skillDataWithType[(int)type][Math.Max(level, 0)];
	}

	// 클리어 레벨과 선택 정보로 스킬 레벨을 다시 계산 (열린 줄 수 - 1, -1 = 없음)
	public void CheckSkillLevel()
	{
		for (int type = 0; type < _skillLevel.Length; type++)
		{
			_skillLevel[type] = -1;
			// Types missing from the table stay at -1.
			if (type >= _skillDataWithType.Length)
				continue;

			for (int i = 0; i < _skillDataWithType[type].Count; i++)
			{
				int openLevel = _skillDataWithType[type][i].openLevel;
				// A row counts when its open level is cleared and either no other type opens there
				// or the player chose this type there. Example: rows opening at 2, 5 and 8, where
				// 5 is a shared choice not given to this type, with last clear 6, give level 0.
				if (openLevel > -1 && openLevel <= GetLastClearLevel() &&
					(IsOnlyOneSkillInClearLevel((InGameMgr.SkillType)type, openLevel) || IsSelectedSkill(type, openLevel)))
				{
					_skillLevel[type]++;
				}
			}
		}
	}

	// 리플레이 중에는 기록 당시의 스킬 레벨
	public int GetSkillLevel(InGameMgr.SkillType type)
	{
		if (_replayDataMgr.NowReplaying())
		{
			// A replay uses the levels saved in its header, so every skill query matches the
			// recorded game.
			return _replayDataMgr.GetDataHead().skillLevelArr[(int)type];
		}

		return _skillLevel[(int)type];
	}

	public bool GetSkillEnable(InGameMgr.SkillType type)
	{
		return GetSkillLevel(type) >= 0;
	}

	public void CopySkillLevelArr(ref int[] arr)
	{
		for (int i = 0; i < arr.Length; i++)
		{
			// Copies the player's own levels, not a replay's; arr's length sets how many are
			// copied and must not exceed SkillType.EndIdx.
			arr[i] = _skillLevel[i];
		}
	}

	public float GetSkillActiveTime(InGameMgr.SkillType type)
	{
		return GetSkillData(type, GetSkillLevel(type)).activeTime;
	}

	public float GetSkillCoolTime(InGameMgr.SkillType type)
	{
		return GetSkillData(type, GetSkillLevel(type)).coolTime;
	}

	public float GetSkillActiveDelayTime(InGameMgr.SkillType type)
	{
		return GetSkillData(type, GetSkillLevel(type)).activeDelayTime;
	}

	public float GetSkillConcentrateSlowRatio()
	{
		return GetSkillData(InGameMgr.SkillType.Concentrate, GetSkillLevel(InGameMgr.SkillType.Concentrate)).slowRatio;
	}

	// 멀티샷이 없으면 0
	public int GetSkillMultiShotCount(int level = -1)
	{
		if (level == -1)
		{
			// Only the default path checks ownership; an explicit level is looked up directly.
			level = GetSkillLevel(InGameMgr.SkillType.MultiShot);
			if (level < 0)
				return 0;
		}

		return GetSkillData(InGameMgr.SkillType.MultiShot, level).multiShotCount;
	}

	public float PCMultishoAngle()
	{
		return GetSkillData(InGameMgr.SkillType.MultiShot, GetSkillLevel(InGameMgr.SkillType.MultiShot)).multiShotAngle;
	}

	public int GetSkillPenetrateMaxCount()
	{
		return GetSkillData(InGameMgr.SkillType.Penetrate, GetSkillLevel(InGameMgr.SkillType.Penetrate)).penetrateMax;
	}

	public int GetSkillPenetrateMaxCount_MultiShotArrow()
	{
		return GetSkillData(InGameMgr.SkillType.Penetrate, GetSkillLevel(InGameMgr.SkillType.Penetrate)).penetrateMaxSpread;
	}

	public int GetSkillOpenLevelListCount()
	{
		return _skillOpenLevelList.Count;
	}

	public int GetSkillOpenLevel(int i)
	{
		return _skillOpenLevelList[i];
	}

	public int GetSkillOpenLevel(int skillIdx, int levelIdx)
	{
		return _skillDataWithType[skillIdx][levelIdx].openLevel;
	}

	public int GetSkillInfoDataLength()
	{
		return _skillDataWithType.Length;
	}

	public int GetSkillInfoDataLenthWithSkillType(int skillIdx)
	{
		return _skillDataWithType[skillIdx].Count;
	}

	public bool IsOnlyOneSkillInClearLevel(InGameMgr.SkillType type, int openLevel)
	{
		for (int i = 0; i < _skillData.Length; i++)
		{
			// Also true when nothing opens at openLevel.
			if (_skillData[i].openLevel == openLevel && _skillData[i].skillType != (int)type)
				return false;
		}

		return true;
	}

	public InGameMgr.SkillType SelectedSkillInOpenLevel(int openLevel)
	{
		for (int i = 0; i < _fileSaveData._skillSelectInfo.Length; i++)
		{
			// Returns the first type whose choice list holds the level;
			// ChangeSelectSkillInClearLevel keeps that to at most one.
			if (_fileSaveData._skillSelectInfo[i].Contains(openLevel))
				return (InGameMgr.SkillType)i;
		}

		return InGameMgr.SkillType.EndIdx;
	}

	public bool IsSelectedSkill(int skillIdx, int openLevel)
	{
		return _fileSaveData._skillSelectInfo[skillIdx].Contains(openLevel);
	}

	// 선택 레벨에서는 한 스킬만 선택된다
	public void ChangeSelectSkillInClearLevel(int skillIdx, int openLevel, bool isOn)
	{
		for (int i = 0; i < _fileSaveData._skillSelectInfo.Length; i++)
		{
			// The level is removed from every type first, so at most one type holds it; isOn false
			// just clears the choice.
			_fileSaveData._skillSelectInfo[i].Remove(openLevel);
		}

		if (isOn)
		{
			_fileSaveData._skillSelectInfo[skillIdx].Add(openLevel);
		}

		// Skill levels depend on the choice, so they are recomputed now.
		CheckSkillLevel();
	}

	public bool CheckNoSelectSkill()
	{
		for (int i = 0; i < _skillOpenLevelList.Count; i++)
		{
			int openLevel = _skillOpenLevelList[i];
			// True as soon as a cleared choice level has no chosen skill; single-skill levels
			// never count because GetSelectSkillInClearLevel is false for them.
			if (openLevel <= GetLastClearLevel() && GetSelectSkillInClearLevel(openLevel) &&
				SelectedSkillInOpenLevel(openLevel) == InGameMgr.SkillType.EndIdx)
			{
				return true;
			}
		}

		return false;
	}

	// 해당 레벨에서 열리는 스킬이 하나뿐이면 그 타입, 아니면 EndIdx(5)
	public int GetOpenSkillInClearLevel(int level)
	{
		int skillType = (int)InGameMgr.SkillType.EndIdx;
		for (int i = 0; i < _skillData.Length; i++)
		{
			if (_skillData[i].openLevel == level)
			{
				// EndIdx is both the nothing-found-yet marker and the answer for a level shared by
				// two types, so a level that opens nothing also returns EndIdx.
				if (skillType != (int)InGameMgr.SkillType.EndIdx && skillType != _skillData[i].skillType)
					return (int)InGameMgr.SkillType.EndIdx;

				skillType = _skillData[i].skillType;
			}
		}

		return skillType;
	}

	public int GetOpenSkillLevelInClearLevel(int openLevel, int skillIdx)
	{
		for (int i = 0; i < _skillDataWithType[skillIdx].Count; i++)
		{
			if (_skillDataWithType[skillIdx][i].openLevel == openLevel)
				return i;
		}

		return -1;
	}

	// 여러 스킬 중 선택하는 레벨인지
	public bool GetSelectSkillInClearLevel(int level)
	{
		// The open-list check separates a real choice level from a level that opens no skill,
		// since both get EndIdx from GetOpenSkillInClearLevel.
		return level > -1 && _skillOpenLevelList.Contains(level) &&
			GetOpenSkillInClearLevel(level) == (int)InGameMgr.SkillType.EndIdx;
	}

	// 없으면 -1
	public int GetNextSkillOpenLevel(int lastClearLevel)
	{
		for (int i = 0; i < _skillOpenLevelList.Count; i++)
		{
			// The list is sorted ascending, so the first level above lastClearLevel is the next
			// one.
			if (_skillOpenLevelList[i] > lastClearLevel)
				return _skillOpenLevelList[i];
		}

		return -1;
	}

	public SkillOpenInfo GetSkillOpenInfo(int openLevel)
	{
		SkillOpenInfo info;
		info.skillType = GetOpenSkillInClearLevel(openLevel);
		// A choice level gives levelUp true with skillLevel 0; a single-skill level gives that
		// type and its row's index, the skill level reached there.
		info.levelUp = info.skillType == (int)InGameMgr.SkillType.EndIdx;
		info.skillLevel = info.levelUp ? 0 : GetOpenSkillLevelInClearLevel(openLevel, info.skillType);

		return info;
	}

	//==================================================
	// 상점 (IAP 인덱스 = 스킨 인덱스, 광고 제거는 productId "removeAds" 줄)
	public int GetIAPCount()
	{
		return _skinData.Length;
	}

	public string GetIAPProductID(int idx)
	{
		return _skinData[idx].productId;
	}

	// 없으면 0
	public int GetIAPItemIdxWithProductID(string productId)
	{
		// The first row with a matching product id wins.
		for (int i = 0; i < _skinData.Length; i++)
		{
			if (_skinData[i].productId == productId)
				return i;
		}

		return 0;
	}

	public void SetOpenIAPItem(int idx)
	{
		// The remove-ads row is handled as an option and saved through SetNoAds; any other index
		// is a skin and saved with the player data.
		if (idx == GetRemoveAdsShopIdx())
		{
			SetNoAds(true);
		}
		else
		{
			AddSkinOpen(idx);
			SavePlayerData();
		}
	}

	public int GetRemoveAdsShopIdx()
	{
		return GetIAPItemIdxWithProductID(_removeAdsProductID);
	}

	public string GetSkinMarketID(int skinIdx)
	{
		return GetIAPProductID(skinIdx);
	}

	public string GetSkinPrice(int skinIdx)
	{
		return _skinData[skinIdx].priceText;
	}

	public bool GetSkinShopEvent(int skinIdx)
	{
		return _skinData[skinIdx].isEvent;
	}

	public string GetSkinEventText(int skinIdx)
	{
		return _multiLangMgr.GetString(_skinData[skinIdx].eventTextKey);
	}

	public string GetSkinShopEventOption1(int skinIdx)
	{
		return _skinData[skinIdx].eventOpt1;
	}

	public string GetSkinShopEventOption2(int skinIdx)
	{
		return _skinData[skinIdx].eventOpt2;
	}

	public string GetSkinName(int skinIdx)
	{
		return _multiLangMgr.GetString(_skinData[skinIdx].nameKey);
	}

	// 구매 실패 시 -1 이 올 수 있다
	public string GetSkinNameText(int idx)
	{
		if (idx < 0 || idx >= _skinData.Length)
			return "";

		return GetSkinName(idx);
	}

	//==================================================
	// 튜토리얼: 튜토리얼 레벨을 이미 클리어했으면 완료 (TutorialEnd 줄은 연결된 첫 줄의 레벨)
	public bool TutorialComplete(int tutorialIdx)
	{
		TutorialData[] arrTutorialData = TutorialMgr.Instance._arrTutorialData;
		int idx = tutorialIdx;
		// TutorialEnd rows point through _nLevelIdx to another tutorial row; the chain is followed
		// until a row of another kind, whose level decides completion.
		while (arrTutorialData[idx]._eStartState == TutorialData.StartState.TutorialEnd)
		{
			idx = arrTutorialData[idx]._nLevelIdx;
		}

		return arrTutorialData[idx]._nLevelIdx <= GetLastClearLevel();
	}
}
