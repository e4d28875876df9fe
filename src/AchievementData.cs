// 업적 한 줄 (Data/Achievement)
public struct AchievementData
{
	public enum AchieveType
	{
		/// <summary>
		/// DataMgr.CheckLevelClearCount checks LevelClearCount with cleared levels and
		/// LevelPerfectCount with stars, each against its maximum.
		/// </summary>
		LevelClearCount,
		LevelPerfectCount,
		LevelClear_Arrow,
		LevelClear_Time,
		KillMob_OneShot,
		KillMob_OneArrow,
		KillMob_Distance,
		ModeGrade,
	}

	public AchieveType	type;
	public string		sID;
	public SInt			value1;
	public SInt			value2;
}
