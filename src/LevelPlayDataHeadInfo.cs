// 스테이지 저장 정보 헤드 (GD.dat)
public struct LevelPlayDataHeadInfo
{
	public SInt _nLastClearLevel;
	public SInt _nLevelMaxCount;
	public SInt _nDefenceModeLevelCount;
	public SInt _nTargetRangeLevelCount;
}
